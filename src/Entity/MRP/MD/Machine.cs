/*
 * Describes a machine valid from StartDate to EndDate, with the island and region it belongs to,
 * its MachineType and ShiftType, and its shift count, shift quota, quantity and maximum and normal
 * work days per week. All of these are plain settable properties with no logic.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.MD
{
    public class Machine
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Island { get; set; }
        public string Region { get; set; }
        public MachineType MachineType { get; set; }
        public ShiftType ShiftType { get; set; }
        public int ShiftPerDay { get; set; }
        public double ShiftQuota { get; set; }
        public double Qty { get; set; }
        public double MaxWorkDayPerWeek { get; set; }
        public double NormalWorkDayPerWeek { get; set; }
    }
}
