using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class LocationLotDetail
    {
        public int Id { get; set; }
        public string Item { get; set; }
        public string Location { get; set; }
        public decimal Qty { get; set; }
        public QualityType QualityType { get; set; }
        public bool IsFreeze { get; set; }
    }
}
