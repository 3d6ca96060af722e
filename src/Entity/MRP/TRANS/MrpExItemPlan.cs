namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExItemPlan
    {
        public int Id { get; set; }
    }
}
