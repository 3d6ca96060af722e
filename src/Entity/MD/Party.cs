namespace com.Daldezo.Entity.MD
{
    /// <summary>
    /// A party of the orders: a region, a supplier or a customer.
    /// </summary>
    public class Party
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
