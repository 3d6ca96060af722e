namespace com.Daldezo.Resources.ORD
{
    /// <summary>
    /// Message formats: {0} the shipping notice number, {1} the item.
    /// </summary>
    public static class IpMaster
    {
        public const string Errors_ReceiveQtyExcceedOrderQty = "Notice {0}: the quantity received of item {1} exceeds the quantity shipped.";
    }
}
