namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExShiftPlan
    {
        public int Id { get; set; }
    }
}
