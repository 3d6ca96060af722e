/*
 * One line of bill Bom for an Item, with RateQty, ScrapPercentage and a validity left open-ended
 * when EndDate is null.
 */
using System;

namespace com.Daldezo.Entity.MRP.MD
{
    public class MrpBom
    {
        public int Id { get; set; }
        public string Bom { get; set; }
        public string Item { get; set; }
        public double RateQty { get; set; }
        public double ScrapPercentage { get; set; }
        public bool IsSection { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
