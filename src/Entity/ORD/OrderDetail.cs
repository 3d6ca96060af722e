/*
 * Holds one order line: item, units, lot rounding, locations, window time and the ordered,
 * required, shipped, received and scrapped quantities, with external references. Its BOM lines,
 * operations, tracers, bind demand and inputs sit in public fields that start null.
 * AddOrderDetailInput is the only member that creates one of these lists itself.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderDetail
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int Sequence { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string ReferenceItemCode { get; set; }
        public string Routing { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal UnitCount { get; set; }
        public decimal MinLotSize { get; set; }
        public RoundUpOption RoundUpOption { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string LocationFromName { get; set; }
        public string LocationToName { get; set; }
        /// <summary>
        /// WindowTime and EndDate are nullable, so an unset line reads null here, unlike the
        /// non-nullable OrderMaster.WindowTime.
        /// </summary>
        public DateTime? WindowTime { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal RequiredQty { get; set; }
        public QualityType QualityType { get; set; }
        public OrderType OrderType { get; set; }
        public decimal ShippedQty { get; set; }
        public decimal ReceivedQty { get; set; }
        public decimal ScrapQty { get; set; }
        public string ExternalOrderNo { get; set; }
        public string ExternalSequence { get; set; }
        public ScheduleType ScheduleType { get; set; }
        public DateTime? EndDate { get; set; }

        // Not stored: filled by the TryLoad methods or by the code that builds an order.
        public IList<OrderBomDetail> OrderBomDetails;
        /// <summary>
        /// These fields stay null when nothing fills them, so a null list can mean unloaded as well
        /// as empty.
        /// </summary>
        public IList<OrderOperation> OrderOperations;
        public IList<OrderTracer> OrderTracerList;
        public BindDemand BindDemand;
        public IList<OrderDetailInput> OrderDetailInputs;

        /// <summary>
        /// The list is created on the first call, and each input is appended by reference, so
        /// adding the same input twice stores it twice. Unlike IpDetail.AddIpDetailInput, this
        /// method copies no keys onto the input.
        /// </summary>
        public void AddOrderDetailInput(OrderDetailInput orderDetailInput)
        {
            if (OrderDetailInputs == null)
            {
                OrderDetailInputs = new List<OrderDetailInput>();
            }
            OrderDetailInputs.Add(orderDetailInput);
        }
    }
}
