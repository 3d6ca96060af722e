namespace com.Daldezo.CodeMaster
{
    public enum WorkingCalendarType
    {
        Work = 1
    }
}
