/*
 * Holds one line of a notice (IpNo) with its order link, item, units, quantities, locations and
 * state flags, plus two lists kept in public fields. Inputs join through AddIpDetailInput, which
 * stamps each one with this line's keys, and ReceiveQtyInput totals their ReceiveQty.
 */
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class IpDetail
    {
        public int Id { get; set; }
        public IpDetailType Type { get; set; }
        public QualityType QualityType { get; set; }
        public string IpNo { get; set; }
        public int Sequence { get; set; }
        public string OrderNo { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public int? OrderDetailId { get; set; }
        public int OrderDetailSequence { get; set; }
        public string ExternalOrderNo { get; set; }
        public string ExternalSequence { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal UnitCount { get; set; }
        public decimal Qty { get; set; }
        public decimal ReceivedQty { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string CurrentPartyFrom { get; set; }
        public string CurrentPartyTo { get; set; }
        public bool IsClose { get; set; }
        public bool IsVoid { get; set; }
        public string GapReceiptNo { get; set; }
        public int? GapIpDetailId { get; set; }

        /// <summary>
        /// These are public fields, not properties, so they stay null until AddIpDetailInput or a
        /// caller assigns them, and readers must allow for null.
        /// </summary>
        public IList<IpDetailInput> IpDetailInputs;
        public IList<IpLocationDetail> IpLocationDetails;

        /// <summary>
        /// The quantity being received now: the sum of the inputs, in the detail's Uom.
        /// </summary>
        public decimal ReceiveQtyInput
        {
            // A null list counts as 0, and an empty one also sums to 0. Inputs of 3 and 2.5 give
            // 5.5. ShipQty is not part of the total.
            get { return IpDetailInputs == null ? 0 : IpDetailInputs.Sum(input => input.ReceiveQty); }
        }

        /// <summary>
        /// Adds an input of this line, which takes the line's notice, order line, item and quality.
        /// </summary>
        public void AddIpDetailInput(IpDetailInput ipDetailInput)
        {
            // The list is created on the first call, so a null list means no input has been added
            // through this method.
            if (IpDetailInputs == null)
            {
                IpDetailInputs = new List<IpDetailInput>();
            }
            // These five values overwrite whatever the caller set, so every input added here
            // matches this line's IpNo, order type, order line, item and quality. Values such as
            // HuId, LotNo and ShipQty stay as given. An input added twice is stored twice.
            ipDetailInput.IpNo = IpNo;
            ipDetailInput.OrderType = OrderType;
            ipDetailInput.OrderDetailId = OrderDetailId;
            ipDetailInput.Item = Item;
            ipDetailInput.QualityType = QualityType;
            IpDetailInputs.Add(ipDetailInput);
        }
    }
}
