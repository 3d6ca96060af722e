namespace com.Daldezo.Entity.BIL
{
    /// <summary>
    /// What is owed to the party for consignment stock, in bill units (UnitQty base units each):
    /// PlanQty planned, ActingQty settled so far.
    /// </summary>
    public class PlanBill
    {
        public int Id { get; set; }
        public string Party { get; set; }
        public string BillAddress { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal PlanQty { get; set; }
        public decimal ActingQty { get; set; }

        /// <summary>
        /// The settlement to make now (bill units), where and for which unit; not stored.
        /// </summary>
        public decimal CurrentActingQty;
        public string CurrentLocation;
        public string CurrentHuId;
    }
}
