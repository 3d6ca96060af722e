using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.MD
{
    public class ProdLineExInstance
    {
        public int Id { get; set; }
        public string ProductLine { get; set; }
        public string Item { get; set; }
        public TimeUnit DateType { get; set; }
        public string DateIndex { get; set; }
        public bool IsManualCreate { get; set; }
        public bool IsRelease { get; set; }
        public string Region { get; set; }
        public string ProductType { get; set; }
        public ApsPriorityType ApsPriority { get; set; }
        public ShiftType ShiftType { get; set; }
        public double Correction { get; set; }

        /// <summary>
        /// Always 0 here; the section plans mapped from the instance compute their own. It keeps
        /// AutoMapper from flattening Correction.Qty into them, which fails on this runtime.
        /// </summary>
        public double CorrectionQty { get; set; }
        public double EconomicLotSize { get; set; }
        public double MaxLotSize { get; set; }
        public double MinLotSize { get; set; }
        public double Quota { get; set; }
        public double MrpSpeed { get; set; }
        public double RccpSpeed { get; set; }
        public double SpeedTimes { get; set; }
        public double SwitchTime { get; set; }
        public double TurnQty { get; set; }
    }
}
