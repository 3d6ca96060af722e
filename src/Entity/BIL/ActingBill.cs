using System;

namespace com.Daldezo.Entity.BIL
{
    /// <summary>
    /// One settlement of a plan bill: Qty bill units now owed to the party.
    /// </summary>
    public class ActingBill
    {
        public int Id { get; set; }
        public int PlanBill { get; set; }
        public string Party { get; set; }
        public string BillAddress { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal Qty { get; set; }
        public string Location { get; set; }
        public string HuId { get; set; }
        public DateTime EffectiveDate { get; set; }
        public bool IsVoid { get; set; }
    }
}
