namespace com.Daldezo.CodeMaster
{
    public enum WorkingCalendarType
    {
        Work = 0,
        Rest = 1
    }
}
