/*
 * An order record that shift plans find by PlanNo. It carries the line, section, DateIndex, start
 * and window times, the ExOrderNo and an OrderStatus.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExOrder
    {
        public int Id { get; set; }
        public string PlanNo { get; set; }
        public DateTime PlanVersion { get; set; }
        public string DateIndex { get; set; }
        public string ProductLine { get; set; }
        public string Section { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public string ExOrderNo { get; set; }
        public OrderStatus Status { get; set; }
    }
}
