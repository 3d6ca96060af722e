namespace com.Daldezo.Entity.MD
{
    /// <summary>
    /// BaseQty of BaseUom make AlterQty of AlterUom, for the item, or for every item when Item is null.
    /// </summary>
    public class UomConversion
    {
        public int Id { get; set; }
        public string Item { get; set; }
        public string BaseUom { get; set; }
        public string AlterUom { get; set; }
        public decimal BaseQty { get; set; }
        public decimal AlterQty { get; set; }
    }
}
