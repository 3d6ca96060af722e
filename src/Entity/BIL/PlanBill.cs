namespace com.Daldezo.Entity.BIL
{
    public class PlanBill
    {
        public int Id { get; set; }
    }
}
