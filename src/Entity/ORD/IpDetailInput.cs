using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// One shipped (ShipQty) or received (ReceiveQty) quantity of an IpDetail, in the detail's Uom,
    /// with its HU, lot and bills.
    /// </summary>
    public class IpDetailInput
    {
        public decimal ShipQty { get; set; }
        public decimal ReceiveQty { get; set; }
        public string IpNo { get; set; }
        public OrderType OrderType { get; set; }
        public int? OrderDetailId { get; set; }
        public string Item { get; set; }
        public QualityType QualityType { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string Bin { get; set; }
        public string SequenceNo { get; set; }
        public string WMSIpSeq { get; set; }
        public string ManufactureParty { get; set; }
        public bool IsCreatePlanBill { get; set; }
        public bool IsConsignment { get; set; }
        public bool IsFreeze { get; set; }
        public int? PlanBill { get; set; }
        public int? ActingBill { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }

        /// <summary>
        /// The location lines this input received, each with the quantity received from it (base Uom).
        /// </summary>
        public IList<IpLocationDetail> ReceivedIpLocationDetailList;

        public void AddReceivedIpLocationDetail(IpLocationDetail ipLocationDetail)
        {
            if (ReceivedIpLocationDetailList == null)
            {
                ReceivedIpLocationDetailList = new List<IpLocationDetail>();
            }
            ReceivedIpLocationDetailList.Add(ipLocationDetail);
        }
    }
}
