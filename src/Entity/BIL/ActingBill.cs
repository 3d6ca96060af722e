namespace com.Daldezo.Entity.BIL
{
    public class ActingBill
    {
        public int Id { get; set; }
    }
}
