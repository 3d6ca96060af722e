/*
 * Holds an item's ATPQty at one location, keyed by Id.
 */
namespace com.Daldezo.Entity.VIEW
{
    public class LocationDetailView
    {
        public int Id { get; set; }
        public string Item { get; set; }
        public string Location { get; set; }
        public decimal ATPQty { get; set; }
    }
}
