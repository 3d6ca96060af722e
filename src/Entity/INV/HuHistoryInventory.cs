/*
 * Quantity of one handling unit and lot of an item in a location, with its quality type.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class HuHistoryInventory
    {
        public string Location { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public decimal Qty { get; set; }
        public QualityType QualityType { get; set; }
    }
}
