/*
 * Stock per location, item and maker: the total Qty beside separate consignment, reject,
 * qualified, ATP and freeze quantities.
 */
namespace com.Daldezo.Entity.INV
{
    public class HistoryInventory
    {
        public string Location { get; set; }
        public string Item { get; set; }
        public string ManufactureParty { get; set; }
        public decimal Qty { get; set; }
        public decimal CsQty { get; set; }
        public decimal RejectQty { get; set; }
        public decimal QualifyQty { get; set; }
        public decimal ATPQty { get; set; }
        public decimal FreezeQty { get; set; }
    }
}
