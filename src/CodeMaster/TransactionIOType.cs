namespace com.Daldezo.CodeMaster
{
    /// <summary>
    /// Direction of a location transaction. The pieces spell it both ways; OUT and IN are the same values.
    /// </summary>
    public enum TransactionIOType
    {
        In = 0,
        Out = 1,
        IN = In,
        OUT = Out
    }
}
