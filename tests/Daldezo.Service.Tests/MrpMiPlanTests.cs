/*
 * Tests of the mixing line calls: adjusting day plans, releasing them into shift and hour plans,
 * and adjusting shift plans. The constructor seeds 30 kept-free minutes per shift and three 8-hour
 * shifts, so a day has 1440 - 90 = 1350 minutes and a shift 450. In every expected figure the
 * target quantity is CurrentCheQty × UnitCount, AdjustQty is that target less Qty, and a plan
 * needs CurrentCheQty × WorkHour minutes. Each call returns the minutes left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Service.MRP;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    public class MrpMiPlanTests : TestBase
    {
        private readonly IMrpMgr mrpMgr;
        /// <summary>
        /// Tomorrow, the date every helper plan is for.
        /// </summary>
        private readonly DateTime planDate = DateTime.Today.AddDays(1);
        /// <summary>
        /// Three hours before today's midnight, the version of every helper plan.
        /// </summary>
        private readonly DateTime planVersion = DateTime.Today.AddHours(-3);

        /// <summary>
        /// Three MI shifts of eight hours from midnight; 30 minutes of each are kept free.
        /// </summary>
        public MrpMiPlanTests()
        {
            mrpMgr = container.Resolve<IMrpMgr>();
            // The 30 kept-free minutes, taken from each shift in the expected figures.
            genericMgr.Create(new EntityPreference { Id = (int)EntityPreference.CodeEnum.LastShiftTime, Value = "30" });
            genericMgr.Create(new ShiftDetail { Shift = "MI1", StartTime = "00:00", EndTime = "08:00", IsActive = true });
            genericMgr.Create(new ShiftDetail { Shift = "MI2", StartTime = "08:00", EndTime = "16:00", IsActive = true });
            // MI3 ends at midnight, closing the 24-hour day.
            genericMgr.Create(new ShiftDetail { Shift = "MI3", StartTime = "16:00", EndTime = "00:00", IsActive = true });
        }

        private MrpMiPlan Plan(string item, int sequence, double qty, double currentCheQty, double unitCount, double workHour)
        {
            return new MrpMiPlan
            {
                ProductLine = "MI01", PlanDate = planDate, PlanVersion = planVersion, Item = item, Uom = "EA", Sequence = sequence,
                Qty = qty, CurrentCheQty = currentCheQty, UnitCount = unitCount, WorkHour = workHour
            };
        }

        private MrpMiShiftPlan ShiftPlan(string item, double qty, double currentCheQty, double unitCount, double workHour)
        {
            return new MrpMiShiftPlan
            {
                ProductLine = "MI01", PlanDate = planDate, PlanVersion = planVersion, Item = item, Uom = "EA", Sequence = 10,
                Qty = qty, CurrentCheQty = currentCheQty, UnitCount = unitCount, WorkHour = workHour
            };
        }

        [Fact]
        public void AdjustMrpMiPlan_StoresThePlansAndReturnsTheMinutesLeftInTheDay()
        {
            MrpMiPlan stored = Plan("A", 10, 90, 0, 20, 2);
            stored.Id = 5;
            // Stored under Id 5 so the edit can refer to it.
            genericMgr.Create(stored);
            // The planner's edit comes back as a copy of the stored row, as a client sends it.
            MrpMiPlan edited = Plan("A", 10, 90, 5, 20, 2);
            edited.Id = 5;
            // Has no Id; the expected rows give it the next one, 6.
            MrpMiPlan added = Plan("B", 20, 40, 4, 10, 3);

            double left = mrpMgr.AdjustMrpMiPlan(new List<MrpMiPlan> { edited, added });

            // 1440 - 3 * 30, less 100 / 20 * 2 for A and 40 / 10 * 3 for B.
            Assert.Equal(1328, left, 6);
            var rows = genericMgr.FindAllWithNativeSql<object[]>("select Id, Item, AdjustQty from MRP_MrpMiPlan order by Id");
            // A's target is 5 × 20 = 100, so AdjustQty is 100 - 90 = 10; B's 4 × 10 = 40 equals
            // its Qty, giving 0.
            Assert.Equal(new[] { "5 A 10", "6 B 0" }, rows.Select(r => string.Join(" ", r)).ToArray());
        }

        [Fact]
        public void ReleaseMiPlan_MakesANewActiveDateIndexTheShiftPlansAndTheHourPlans()
        {
            // An active date index of an earlier version for the same date; the release is
            // expected to leave it inactive.
            var previous = new MrpMiDateIndex { ProductLine = "MI01", PlanDate = planDate, PlanVersion = planVersion.AddDays(-1), IsActive = true };
            genericMgr.Create(previous);
            // A needs 100 * 5 = 500 minutes, 50 more than MI1 has; B's 60 minutes follow in MI2.
            var plans = new List<MrpMiPlan> { Plan("A", 10, 1000, 100, 10, 5), Plan("B", 20, 300, 30, 10, 2) };

            double left = mrpMgr.ReleaseMiPlan(plans);

            // A needs 100 × 5 = 500 minutes and B 30 × 2 = 60, 560 in all.
            Assert.Equal(1440 - 90 - 560, left, 6);
            var dateIndexes = genericMgr.FindAll<MrpMiDateIndex>("from MrpMiDateIndex order by Id");
            Assert.Equal(new[] { false, true }, dateIndexes.Select(d => d.IsActive).ToArray());
            MrpMiDateIndex released = dateIndexes.Last();
            Assert.Equal(planVersion, released.PlanVersion);

            var shiftPlans = genericMgr.FindAll<MrpMiShiftPlan>("from MrpMiShiftPlan where CreateDate = ? order by Shift, Sequence", released.CreateDate);
            // MI1's 450 minutes take 900 A at 10 minutes per 20; A's remaining 100 and all of B go
            // to MI2.
            Assert.Equal(new[] { "MI1 A 900", "MI2 A 100", "MI2 B 300" }, shiftPlans.Select(p => p.Shift + " " + p.Item + " " + p.Qty).ToArray());
            // The MI2 row is expected to span the whole shift, 08:00 to 16:00.
            Assert.Equal(planDate.AddHours(8), shiftPlans[1].StartTime);
            Assert.Equal(planDate.AddHours(16), shiftPlans[1].WindowTime);

            // The hours of MI1 carry 900 A; 08:00 has A's last 50 minutes and B's first 10.
            var hours = genericMgr.FindAllWithNativeSql<object[]>("select Item, StartTime, Qty from MRP_MrpMiHourPlan where DateIndexId = ? order by StartTime, Sequence", released.Id);
            Assert.Equal(11, hours.Count);
            Assert.Equal(1000, hours.Where(h => (string)h[0] == "A").Sum(h => (double)h[2]), 6);
            // 50 minutes make 100 A; B makes 300 in 60 minutes, so its 10 minutes make 50.
            Assert.Equal(new[] { "A 100", "B 50" }, hours.Where(h => (DateTime)h[1] == planDate.AddHours(8)).Select(h => h[0] + " " + Math.Round((double)h[2], 6)).ToArray());
        }

        [Fact]
        public void AdjustMrpMiShiftPlan_StoresTheShiftPlansAndReturnsTheMinutesLeftInTheShift()
        {
            MrpMiShiftPlan stored = ShiftPlan("A", 100, 12, 10, 5);
            stored.Shift = "MI2";
            genericMgr.Create(stored);

            double left = mrpMgr.AdjustMrpMiShiftPlan(new List<MrpMiShiftPlan> { stored });

            // 480 - 30, less 120 / 10 * 5.
            Assert.Equal(390, left, 6);
            // 12 × 10 = 120 target less Qty 100.
            Assert.Equal(20d, genericMgr.FindAllWithNativeSql<double>("select AdjustQty from MRP_MrpMiShiftPlan where Id = ?", stored.Id).Single());
        }

        [Fact]
        public void AdjustMrpMiShiftPlan_ANewRowTakesItsShiftAndTimesFromTheExistingRows()
        {
            MrpMiShiftPlan stored = ShiftPlan("A", 100, 10, 10, 2);
            stored.Shift = "MI2";
            stored.StartTime = planDate.AddHours(8);
            stored.WindowTime = planDate.AddHours(16);
            stored.CreateDate = planVersion.AddHours(1);
            genericMgr.Create(stored);
            // A new row with no shift or times, placed first in the list.
            MrpMiShiftPlan added = ShiftPlan("B", 0, 3, 10, 4);

            double left = mrpMgr.AdjustMrpMiShiftPlan(new List<MrpMiShiftPlan> { added, stored });

            // Stored needs 10 × 2 = 20 minutes and added 3 × 4 = 12.
            Assert.Equal(450 - 20 - 12, left, 6);
            var row = genericMgr.FindAllWithNativeSql<object[]>("select Shift, StartTime, WindowTime, CreateDate, AdjustQty from MRP_MrpMiShiftPlan where Id = ?", added.Id).Single();
            // The new row is expected to copy shift, times and CreateDate from the stored row,
            // with AdjustQty 3 × 10 - 0 = 30.
            Assert.Equal(new object[] { "MI2", stored.StartTime, stored.WindowTime, stored.CreateDate, 30d }, row);
        }

        [Fact]
        public void MiPlanAdjustmentsTakeOneDateAndOneVersionPerCall()
        {
            MrpMiPlan otherDate = Plan("B", 20, 10, 1, 10, 1);
            otherDate.PlanDate = planDate.AddDays(1);
            MrpMiPlan otherVersion = Plan("B", 20, 10, 1, 10, 1);
            otherVersion.PlanVersion = planVersion.AddHours(1);
            MrpMiShiftPlan stored = ShiftPlan("A", 10, 1, 10, 1);
            stored.Shift = "MI1";
            genericMgr.Create(stored);
            MrpMiShiftPlan otherShiftVersion = ShiftPlan("B", 10, 1, 10, 1);
            // A fresh Id that is never stored, with a later version than the stored row.
            otherShiftVersion.Id = stored.Id + 1;
            otherShiftVersion.Shift = "MI1";
            otherShiftVersion.PlanVersion = planVersion.AddHours(1);

            // Two plan dates in one call.
            Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpMiPlan(new List<MrpMiPlan> { Plan("A", 10, 10, 1, 10, 1), otherDate }));
            // Two versions in one release.
            Assert.Throws<BusinessException>(() => mrpMgr.ReleaseMiPlan(new List<MrpMiPlan> { Plan("A", 10, 10, 1, 10, 1), otherVersion }));
            // Two versions among the shift plans.
            Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpMiShiftPlan(new List<MrpMiShiftPlan> { stored, otherShiftVersion }));
            // The refused calls are expected to store no plan and no date index.
            Assert.Empty(genericMgr.FindAll<MrpMiPlan>("from MrpMiPlan"));
            Assert.Empty(genericMgr.FindAll<MrpMiDateIndex>("from MrpMiDateIndex"));
        }
    }
}
