namespace com.Daldezo.CodeMaster
{
    /// <summary>
    /// Where a handling unit stands. The pieces use several names for each state; they share its value.
    /// </summary>
    public enum HuStatus
    {
        None = 0,
        NotInLocation = None,
        InLocation = 1,
        Loaded = InLocation,
        InTransit = 2,
        InTransitInventory = InTransit,
        Shipped = InTransit
    }
}
