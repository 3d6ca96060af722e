/*
 * Holds one item line of a flow: units, lot size and rounding, an optional strategy, locations,
 * order quantity, active and auto-create flags, a date range, stock limits, MRP weight and
 * priority, batch size, BOM and machine, plus a BindDemand field.
 */
using System;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Entity.SCM
{
    public class FlowDetail
    {
        public int Id { get; set; }
        public string Flow { get; set; }
        public int Sequence { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitCount { get; set; }
        public decimal MinLotSize { get; set; }
        public RoundUpOption RoundUpOption { get; set; }
        /// <summary>
        /// Strategy is nullable, unlike the non-nullable FlowMaster.FlowStrategy, so a line can
        /// leave it null.
        /// </summary>
        public com.Daldezo.CodeMaster.FlowStrategy? Strategy { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public decimal OrderQty { get; set; }
        public bool IsActive { get; set; }
        public bool IsAutoCreate { get; set; }
        public int ExternalSequence { get; set; }
        /// <summary>
        /// Both dates are nullable, so either end of the range may be absent.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal SafeStock { get; set; }
        public decimal MaxStock { get; set; }
        public decimal MrpWeight { get; set; }
        public int MrpPriority { get; set; }
        public decimal BatchSize { get; set; }
        public string Bom { get; set; }
        public string Machine { get; set; }

        // Not stored.
        public BindDemand BindDemand;
    }
}
