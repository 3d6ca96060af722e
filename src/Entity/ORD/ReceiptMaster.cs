/*
 * Holds a receipt header: its number, notice, quality, order type, parties and effective date,
 * with its lines in a public list that stays null until assigned.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class ReceiptMaster
    {
        public string ReceiptNo { get; set; }
        public string IpNo { get; set; }
        public QualityType QualityType { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public string PartyFrom { get; set; }
        public string PartyTo { get; set; }
        public DateTime EffectiveDate { get; set; }

        public IList<ReceiptDetail> ReceiptDetails;
    }
}
