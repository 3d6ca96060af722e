namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExSectionPlan
    {
        public int Id { get; set; }
        public double MrpSpeed { get; set; }
    }
}
