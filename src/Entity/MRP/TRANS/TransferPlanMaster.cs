/*
 * Holds a flow and the three plan times that TransferPlan lines also carry, with create audit
 * fields and no release flag or date type.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class TransferPlanMaster
    {
        public int Id { get; set; }
        public string Flow { get; set; }
        public DateTime PlanVersion { get; set; }
        public DateTime SnapTime { get; set; }
        public DateTime SourcePlanVersion { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
