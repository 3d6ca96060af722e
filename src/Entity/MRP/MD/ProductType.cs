namespace com.Daldezo.Entity.MRP.MD
{
    public class ProductType
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
