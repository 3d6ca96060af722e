namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpFiPlan
    {
        public int Id { get; set; }
    }
}
