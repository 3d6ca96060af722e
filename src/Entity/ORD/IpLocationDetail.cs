/*
 * Holds one stock line of a notice line, linked by IpNo and IpDetailId, with its HU, lot, bill,
 * freeze, quality and occupation values, its Qty and ReceivedQty, and the quantity still open.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// The stock that an IpDetail carries, lot by lot, in base Uom.
    /// </summary>
    public class IpLocationDetail
    {
        public int Id { get; set; }
        public string IpNo { get; set; }
        public int IpDetailId { get; set; }
        public OrderType OrderType { get; set; }
        public int? OrderDetailId { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public bool IsCreatePlanBill { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public int? ActingBill { get; set; }
        public bool IsFreeze { get; set; }
        public bool IsATP { get; set; }
        public QualityType QualityType { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
        public decimal Qty { get; set; }
        public decimal ReceivedQty { get; set; }
        public bool IsClose { get; set; }

        public decimal RemainReceiveQty
        {
            // The value is computed on every read and never stored. Qty 10 and ReceivedQty 4 give
            // 6, and ReceivedQty 12 gives -2, since nothing caps it at zero.
            get { return Qty - ReceivedQty; }
        }
    }
}
