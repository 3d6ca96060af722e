/*
 * Holds a flow header: code, description, order type, strategy, parties, locations, resource
 * group, halt and trial times, and scan and creation flags. Its details sit in a public list that
 * AddFlowDetail builds.
 */
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.SCM
{
    public class FlowMaster
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public OrderType Type { get; set; }
        public com.Daldezo.CodeMaster.FlowStrategy FlowStrategy { get; set; }
        public string PartyFrom { get; set; }
        public string PartyTo { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public bool IsActive { get; set; }
        public string ExtraLocationTo { get; set; }
        public ResourceGroup ResourceGroup { get; set; }
        public decimal HaltTime { get; set; }
        public decimal TrialTime { get; set; }
        public bool IsAutoCreate { get; set; }
        public bool IsShipScanHu { get; set; }
        public bool IsReceiveScanHu { get; set; }
        public bool IsManualCreateDetail { get; set; }

        // Not stored: the details the order code works with.
        public IList<FlowDetail> FlowDetails;

        /// <summary>
        /// The list is created on the first call, and details are appended as given. The method
        /// does not set flowDetail.Flow to this Code, so each detail keeps whatever Flow it
        /// carried, and a detail added twice is stored twice.
        /// </summary>
        public void AddFlowDetail(FlowDetail flowDetail)
        {
            if (FlowDetails == null)
            {
                FlowDetails = new List<FlowDetail>();
            }
            FlowDetails.Add(flowDetail);
        }
    }
}
