/*
 * Holds only an integer Id; the class declares no other members.
 */
namespace com.Daldezo.Entity.MRP.MD
{
    public class HuToMapping
    {
        public int Id { get; set; }
    }
}
