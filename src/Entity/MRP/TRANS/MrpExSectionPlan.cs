using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExSectionPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string DateIndex { get; set; }
        public string PlanNo { get; set; }
        public string ProductLine { get; set; }
        public string Section { get; set; }
        public string SectionDescription { get; set; }
        public string ProductType { get; set; }
        public string Remark { get; set; }
        public string Logs { get; set; }
        public int Sequence { get; set; }
        public string Shift { get; set; }
        public DateTime PlanDate { get; set; }
        public DateTime LatestStartTime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public DateTime LastModifyDate { get; set; }
        public ApsPriorityType ApsPriority { get; set; }
        public int TotalAps { get; set; }
        public double Quota { get; set; }
        public double TotalQuota { get; set; }
        public ShiftType ShiftType { get; set; }
        public double MrpSpeed { get; set; }
        public double SpeedTimes { get; set; }
        public double SwitchTime { get; set; }
        public double CurrentSwitchTime { get; set; }
        public double MinLotSize { get; set; }
        public double MaxLotSize { get; set; }
        public double Correction { get; set; }
        public double TurnQty { get; set; }
        public double UpTime { get; set; }
        public double ShiftQty { get; set; }
        public double Qty { get; set; }
        public double CorrectionQty { get; set; }
        public double AdjustQty { get; set; }
        public double LeftQty { get; set; }
        public double LeftCorrectionQty { get; set; }
        public double LeftAdjustQty { get; set; }
        public bool IsEconomic { get; set; }
        public bool IsOld { get; set; }
        public bool IsNew { get; set; }

        /// <summary>
        /// Quantity per minute of the line.
        /// </summary>
        public double Speed
        {
            get { return MrpSpeed; }
        }

        /// <summary>
        /// What one shift of the line makes.
        /// </summary>
        public double ShiftQuota
        {
            get { return Speed * SpeedTimes * (24 / (int)ShiftType) * 60; }
        }

        public double TotalQty
        {
            get { return Qty + CorrectionQty + AdjustQty; }
        }

        /// <summary>
        /// The item plans of the run; not stored with it.
        /// </summary>
        public IList<MrpExItemPlan> MrpExItemPlanList;

        /// <summary>
        /// A release cuts the run into pieces per shift: the Id of the run a piece is cut from,
        /// the run's shifts and switch minutes not yet dealt, and the shift of the piece. Not
        /// stored.
        /// </summary>
        public int NewId;
        public double LeftShiftQty;
        public double LeftSwitchTime;
        public DateTime ShiftDateFrom;
        public DateTime ShiftDateTo;

        public void AddMrpExPlanItem(MrpExItemPlan mrpExItemPlan)
        {
            if (MrpExItemPlanList == null)
            {
                MrpExItemPlanList = new List<MrpExItemPlan>();
            }
            MrpExItemPlanList.Add(mrpExItemPlan);
        }
    }
}
