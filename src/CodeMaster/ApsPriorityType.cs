namespace com.Daldezo.CodeMaster
{
    public enum ApsPriorityType
    {
        Min = 1,
        Stock = 2
    }
}
