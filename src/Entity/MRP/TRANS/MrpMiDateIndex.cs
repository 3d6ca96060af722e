/*
 * Marks a plan version active or not for a product line and PlanDate; CreateDate defaults to the
 * local time at which the object is constructed.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpMiDateIndex
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public DateTime PlanDate { get; set; }
        public string ProductLine { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.Now;
    }
}
