/*
 * Holds an item quantity on a flow, with its order type, destination location, start, window and
 * plan times, and create and last-modify audit fields. It has only auto-properties and no checks,
 * so unset strings stay null and each DateTime stays DateTime.MinValue.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class PurchasePlan
    {
        public int Id { get; set; }
        public string Flow { get; set; }
        public string Item { get; set; }
        public OrderType OrderType { get; set; }
        public string LocationTo { get; set; }
        /// <summary>
        /// Qty is a double while the order entities use decimal, so moving a value between them
        /// needs a conversion.
        /// </summary>
        public double Qty { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public DateTime PlanVersion { get; set; }
        public DateTime SnapTime { get; set; }
        public DateTime SourcePlanVersion { get; set; }
        public int CreateUserId { get; set; }
        public string CreateUserName { get; set; }
        public DateTime CreateDate { get; set; }
        public int LastModifyUserId { get; set; }
        public string LastModifyUserName { get; set; }
        public DateTime LastModifyDate { get; set; }
    }
}
