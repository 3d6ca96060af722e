using System;

namespace com.Daldezo.Entity.SCM
{
    public class FlowDetail
    {
        public int Id { get; set; }
        public string Flow { get; set; }
        public int Sequence { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal UnitCount { get; set; }
        public decimal SafeStock { get; set; }
        public decimal MaxStock { get; set; }
        public decimal MrpWeight { get; set; }
        public string Bom { get; set; }
        public string Machine { get; set; }
    }
}
