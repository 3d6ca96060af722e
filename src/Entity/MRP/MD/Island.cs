/*
 * An island record with a code, description, region and a double quantity.
 */
namespace com.Daldezo.Entity.MRP.MD
{
    public class Island
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Region { get; set; }
        public double Qty { get; set; }
    }
}
