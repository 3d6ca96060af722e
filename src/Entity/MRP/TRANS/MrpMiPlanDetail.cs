/*
 * Holds only two integers: its own Id and a PlanId.
 */
namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpMiPlanDetail
    {
        public int Id { get; set; }
        public int PlanId { get; set; }
    }
}
