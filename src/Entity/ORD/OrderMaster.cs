/*
 * Holds an order header: number, flow, type, subtype, status, priority, quality, strategy, parties
 * and locations with their names, routing, times, scan and fulfil flags, pause state, and release,
 * complete, close and cancel audit values. Its lines and bindings sit in public fields that stay
 * null until assigned, and the class holds no logic of its own.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderMaster
    {
        public string OrderNo { get; set; }
        public string Flow { get; set; }
        public OrderType Type { get; set; }
        public OrderSubType SubType { get; set; }
        public OrderStatus Status { get; set; }
        public OrderPriority Priority { get; set; }
        public QualityType QualityType { get; set; }
        public FlowStrategy OrderStrategy { get; set; }
        public int Sequence { get; set; }
        public string ReferenceOrderNo { get; set; }
        public string ExternalOrderNo { get; set; }
        public string TraceCode { get; set; }
        public string PartyFrom { get; set; }
        public string PartyTo { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string PartyFromName { get; set; }
        public string PartyToName { get; set; }
        public string LocationFromName { get; set; }
        public string LocationToName { get; set; }
        public string Routing { get; set; }
        /// <summary>
        /// StartTime and WindowTime are non-nullable, so an unset header reads DateTime.MinValue
        /// for them, while EffectiveDate stays null.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public DateTime? EffectiveDate { get; set; }
        public bool IsAutoRelease { get; set; }
        public bool IsQuick { get; set; }
        public bool IsShipScanHu { get; set; }
        public bool IsReceiveScanHu { get; set; }
        public bool IsOrderFulfillUC { get; set; }
        public bool IsShipFulfillUC { get; set; }
        public bool IsReceiveFulfillUC { get; set; }
        /// <summary>
        /// The three pause flags are independent booleans, and nothing here keeps them consistent
        /// with each other or with PauseTime and PauseSequence.
        /// </summary>
        public bool IsPause { get; set; }
        public bool IsPlanPause { get; set; }
        public bool IsProductLinePause { get; set; }
        public DateTime? PauseTime { get; set; }
        public int PauseSequence { get; set; }
        /// <summary>
        /// Each audit group pairs a nullable date with a user id that defaults to 0 and a name that
        /// defaults to null. A null date shows that the step has no recorded value.
        /// </summary>
        public DateTime? ReleaseDate { get; set; }
        public int ReleaseUserId { get; set; }
        public string ReleaseUserName { get; set; }
        public DateTime? CompleteDate { get; set; }
        public int CompleteUserId { get; set; }
        public string CompleteUserName { get; set; }
        public DateTime? CloseDate { get; set; }
        public int CloseUserId { get; set; }
        public string CloseUserName { get; set; }
        public DateTime? CancelDate { get; set; }
        public int CancelUserId { get; set; }
        public string CancelUserName { get; set; }

        // Not stored: filled by the TryLoad methods or by the code that builds an order.
        public IList<OrderDetail> OrderDetails;
        /// <summary>
        /// OrderBindings, like OrderDetails, is null until set, so code that walks it must check
        /// for null first.
        /// </summary>
        public IList<OrderBinding> OrderBindings;
    }
}
