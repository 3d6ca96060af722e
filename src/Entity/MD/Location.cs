/*
 * A stock location in a region, with a flag allowing negative stock.
 */
namespace com.Daldezo.Entity.MD
{
    public class Location
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public bool AllowNegative { get; set; }
    }
}
