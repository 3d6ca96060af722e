using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// One quantity moved on an OrderDetail (in its Uom), with its HU, lot and occupation.
    /// </summary>
    public class OrderDetailInput
    {
        public decimal ReceiveQty { get; set; }
        public QualityType QualityType { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string Bin { get; set; }
        public string ManufactureParty { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
        public string IpNo { get; set; }
        public int IpDetId { get; set; }

        public IList<ReceiptDetail> ReceiptDetails;
    }
}
