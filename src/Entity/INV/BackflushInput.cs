/*
 * Carries one component consumption for a reported output. It links the output to its order,
 * receipt and IP lines and to the production line and facility it draws from. It also holds the
 * component item, lot, handling unit, units and quantity. ProductLineLocationDetailList and
 * InventoryTransactionList hold related line-side stock and transaction records.
 */
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// One component to consume for a reported output: Qty in Uom, UnitQty base units per Uom.
    /// </summary>
    public class BackflushInput
    {
        public string ProductLine { get; set; }
        public string ProductLineFacility { get; set; }
        public FlowMaster CurrentProductLine { get; set; }
        public string OrderNo { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public int OrderDetailSequence { get; set; }
        public int OrderDetailId { get; set; }
        public OrderBomDetail OrderBomDetail { get; set; }
        public string ReceiptNo { get; set; }
        public int ReceiptDetailId { get; set; }
        public int ReceiptDetailSequence { get; set; }
        public string IpNo { get; set; }
        public string TraceCode { get; set; }
        public string FGItem { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string Location { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        /// <summary>
        /// Base units follow from Qty times UnitQty: Qty 3 at UnitQty 2 consumes 6 base units.
        /// </summary>
        public decimal UnitQty { get; set; }
        public decimal Qty { get; set; }
        /// <summary>
        /// Both lists are settable properties, so they stay null unless assigned.
        /// </summary>
        public IList<ProductLineLocationDetail> ProductLineLocationDetailList { get; set; }
        public IList<InventoryTransaction> InventoryTransactionList { get; set; }
    }
}
