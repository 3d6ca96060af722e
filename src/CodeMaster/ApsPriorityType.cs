namespace com.Daldezo.CodeMaster
{
    public enum ApsPriorityType
    {
        Stock = 1,
        Qualified = 3,
        Min = 5,
        /// <summary>
        /// The lines of priority 5 are the Min lines: they share the demand first.
        /// </summary>
        Priority5 = Min
    }
}
