namespace com.Daldezo.Entity.MD
{
    public class Item
    {
        public string Code { get; set; }
        public string Uom { get; set; }
    }
}
