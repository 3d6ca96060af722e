namespace com.Daldezo.Entity.MD
{
    public class Item
    {
        public string Code { get; set; }
        public string Uom { get; set; }
        public string Description { get; set; }
        public string ReferenceCode { get; set; }
        public decimal UnitCount { get; set; }
    }
}
