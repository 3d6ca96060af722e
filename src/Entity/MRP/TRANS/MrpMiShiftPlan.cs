namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpMiShiftPlan
    {
        public int Id { get; set; }
    }
}
