/*
 * Holds a sequence header with window and start times, status, quality, order type, close and
 * cancel audit values, and its lines in a public list that starts null.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class SequenceMaster
    {
        public string SequenceNo { get; set; }
        public DateTime WindowTime { get; set; }
        public DateTime StartTime { get; set; }
        public SequenceStatus Status { get; set; }
        public QualityType QualityType { get; set; }
        public OrderType OrderType { get; set; }
        /// <summary>
        /// CloseDate and CancelDate are nullable, while their user ids default to 0.
        /// </summary>
        public DateTime? CloseDate { get; set; }
        public int CloseUserId { get; set; }
        public string CloseUserName { get; set; }
        public DateTime? CancelDate { get; set; }
        public int CancelUserId { get; set; }
        public string CancelUserName { get; set; }

        public IList<SequenceDetail> SequenceDetails;
    }
}
