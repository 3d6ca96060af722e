namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpShipPlan
    {
        public int Id { get; set; }
    }
}
