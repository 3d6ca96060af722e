/*
 * Holds one operation of an order line, keyed by OrderNo, OrderDetailId and Operation, with its
 * OpReference and a backflush flag.
 */
namespace com.Daldezo.Entity.ORD
{
    public class OrderOperation
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int OrderDetailId { get; set; }
        public int Operation { get; set; }
        public string OpReference { get; set; }
        public bool IsBackflush { get; set; }
    }
}
