/*
 * Holds one receipt line: its receipt, order and notice links with their sequences, the item with
 * its units, the received quantity, locations, parties, a void flag and a public list of inputs.
 */
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class ReceiptDetail
    {
        public int Id { get; set; }
        public IpDetailType IpDetailType { get; set; }
        public QualityType QualityType { get; set; }
        public string ReceiptNo { get; set; }
        public int Sequence { get; set; }
        public string OrderNo { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public int OrderDetailId { get; set; }
        public int OrderDetailSequence { get; set; }
        public string IpNo { get; set; }
        /// <summary>
        /// IpNo and IpDetailId are non-nullable here, unlike IpDetail.OrderDetailId, so a line with
        /// no notice reads null and 0.
        /// </summary>
        public int IpDetailId { get; set; }
        public int IpDetailSequence { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal ReceivedQty { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string CurrentPartyFrom { get; set; }
        public string CurrentPartyTo { get; set; }
        public bool IsVoid { get; set; }

        /// <summary>
        /// This public field stays null until assigned, so code walking the inputs must treat null
        /// the same as empty.
        /// </summary>
        public IList<ReceiptDetailInput> ReceiptDetailInputs;
    }
}
