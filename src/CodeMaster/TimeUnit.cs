namespace com.Daldezo.CodeMaster
{
    public enum TimeUnit
    {
        Hour = 1,
        Day = 2
    }
}
