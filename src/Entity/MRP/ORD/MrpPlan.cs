/*
 * A planned quantity for an item at a location and party on PlanDate, under a flow and OrderType,
 * numbered by an integer PlanVersion rather than a DateTime.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.ORD
{
    public class MrpPlan
    {
        public int Id { get; set; }
        public int PlanVersion { get; set; }
        public string Flow { get; set; }
        public OrderType OrderType { get; set; }
        public string Item { get; set; }
        public string Location { get; set; }
        public string Party { get; set; }
        public DateTime PlanDate { get; set; }
        public double LeftQty { get; set; }
    }
}
