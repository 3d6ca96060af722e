namespace com.Daldezo.CodeMaster
{
    public enum SnapType
    {
        Automatic = 0,
        MrpSnap = 1,
        /// <summary>
        /// A snapshot of the orders, from which extrusion plans are released.
        /// </summary>
        Order = 2
    }
}
