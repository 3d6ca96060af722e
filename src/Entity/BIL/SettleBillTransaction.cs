using System;

namespace com.Daldezo.Entity.BIL
{
    /// <summary>
    /// A settlement or its void: BillQty in base units, negative for a void.
    /// </summary>
    public class SettleBillTransaction
    {
        public int Id { get; set; }
        public int ActingBill { get; set; }
        public int PlanBill { get; set; }
        public decimal BillQty { get; set; }
        public bool IsVoid { get; set; }
        public DateTime EffectiveDate { get; set; }
    }
}
