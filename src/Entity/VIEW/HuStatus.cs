/*
 * Carries one handling unit's stock as a view, which inventory packs and repacks hold as CurrentHu
 * and IBillMgr.MergePlanBill takes as a list.
 */
namespace com.Daldezo.Entity.VIEW
{
    /// <summary>
    /// A handling unit with its stock, as IHuMgr.GetHuStatus reads it. Qty in Uom; UnitQty base
    /// units per Uom.
    /// </summary>
    public class HuStatus
    {
        public string HuId { get; set; }
        /// <summary>
        /// Enum names share values: InLocation equals Loaded, and InTransit equals
        /// InTransitInventory and Shipped, so testing one name matches the others.
        /// </summary>
        public com.Daldezo.CodeMaster.HuStatus Status { get; set; }
        public string Item { get; set; }
        public string LotNo { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        /// <summary>
        /// In base units this is Qty times UnitQty: 10 at UnitQty 12 makes 120 of BaseUom.
        /// </summary>
        public decimal Qty { get; set; }
        public com.Daldezo.CodeMaster.QualityType QualityType { get; set; }
        public string Location { get; set; }
        public string Region { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public bool IsFreeze { get; set; }
        public com.Daldezo.CodeMaster.OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
    }
}
