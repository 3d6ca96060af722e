namespace com.Daldezo.CodeMaster
{
    public enum IpStatus
    {
        Closed = 1
    }
}
