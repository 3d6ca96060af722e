/*
 * Holds a notice header: its IpNo, type, status, quality, order type, parties, receive flags, gap
 * setting and close audit values. Its lines sit in the public IpDetails field, which stays null
 * until assigned.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class IpMaster
    {
        public string IpNo { get; set; }
        public IpType Type { get; set; }
        public IpStatus Status { get; set; }
        public QualityType QualityType { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public string SequenceNo { get; set; }
        public string PartyFrom { get; set; }
        public string PartyTo { get; set; }
        public bool IsReceiveFulfillUC { get; set; }
        public bool IsReceiveExceed { get; set; }
        public bool IsReceiveScanHu { get; set; }
        public bool IsAsnUniqueReceive { get; set; }
        public ReceiveGapTo ReceiveGapTo { get; set; }
        /// <summary>
        /// CloseDate is nullable, while CloseUserId and CloseUserName default to 0 and null. A null
        /// CloseDate therefore shows that no close has been recorded.
        /// </summary>
        public DateTime? CloseDate { get; set; }
        public int CloseUserId { get; set; }
        public string CloseUserName { get; set; }

        // Not stored: the lines that the code works with.
        public IList<IpDetail> IpDetails;
    }
}
