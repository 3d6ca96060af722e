/*
 * Marks whether a plan version, keyed by its DateTime, is active for a DateIndex.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExDateIndex
    {
        public int Id { get; set; }
        public string DateIndex { get; set; }
        public DateTime PlanVersion { get; set; }
        public bool IsActive { get; set; }
    }
}
