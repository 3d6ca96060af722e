namespace com.Daldezo.CodeMaster
{
    public enum ResourceGroup
    {
        None = 0,
        MA = 1,
        PP = 2,
        EX = 3,
        ML = 4
    }
}
