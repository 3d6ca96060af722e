/*
 * A handling unit: one lot of an item and version packed as Qty, with its units and quality type.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class Hu
    {
        public string HuId { get; set; }
        public HuOption HuOption { get; set; }
        public string Item { get; set; }
        public string ItemVersion { get; set; }
        public string LotNo { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal Qty { get; set; }
        public QualityType QualityType { get; set; }
    }
}
