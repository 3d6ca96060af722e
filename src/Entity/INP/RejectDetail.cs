/*
 * A reject line holding the quantity and location handled now.
 */
namespace com.Daldezo.Entity.INP
{
    public class RejectDetail
    {
        public int Id { get; set; }
        public decimal CurrentHandleQty { get; set; }
        public string CurrentLocation { get; set; }
    }
}
