/*
 * Holds a pick list line's link to an order and whether the line is closed.
 */
namespace com.Daldezo.Entity.ORD
{
    public class PickListDetail
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public bool IsClose { get; set; }
    }
}
