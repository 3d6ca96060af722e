/*
 * Tests of the extrusion planning calls of the manager resolved from the container: building plan
 * numbers, laying section plans on the calendar, item plan corrections, shift plan edits,
 * releasing one day and the refusals. Each test seeds its own rows through genericMgr from
 * TestBase, makes one or two manager calls and reads the stored rows back, often with native SQL
 * through Row. The fields fix one plan version, snapshot time, week index, Monday and plan date
 * per test instance, and the expected values are computed from them. The helpers give speed, rate
 * and turn values of 1, so in the expected figures one unit takes one minute and a whole shift is
 * 480 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Service.MRP;
using com.Daldezo.Utility;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    /// <summary>
    /// Extrusion line EX1 works three shifts of 8 hours, EX1 06:00-14:00, EX2 14:00-22:00 and EX3
    /// 22:00-06:00, and runs 1 a minute. The plans are of next week, from its Monday.
    /// </summary>
    public class MrpExPlanTests : TestBase
    {
        private readonly IMrpMgr mrpMgr;
        /// <summary>
        /// Now, cut to the whole second by dropping the tick remainder and moved an hour back;
        /// every helper row carries it, and the tests compare it with values read back from the
        /// store.
        /// </summary>
        private readonly DateTime planVersion;
        /// <summary>
        /// Set an hour before the plan version; the released order snapshot and the flow details in
        /// Release are stamped with it.
        /// </summary>
        private readonly DateTime snapTime;
        /// <summary>
        /// Index of the week seven days ahead; as with "2025-07" below, Substring(2, 2) gives the
        /// year's last two digits and Substring(5, 2) the week, the start of every expected plan
        /// number.
        /// </summary>
        private readonly string week;
        private readonly DateTime monday;
        private readonly DateTime planDate;

        public MrpExPlanTests()
        {
            mrpMgr = container.Resolve<IMrpMgr>();
            DateTime now = DateTime.Now;
            planVersion = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)).AddHours(-1);
            snapTime = planVersion.AddHours(-1);
            week = DateTimeHelper.GetWeekOfYear(DateTime.Today.AddDays(7));
            monday = DateTimeHelper.GetWeekIndexDateFrom(week);
            // Wednesday of that week; Release plans and releases this date.
            planDate = monday.AddDays(2);
        }

        /// <summary>
        /// Seeds the three shifts as details and masters, EX3 wrapping past midnight, and flow EX1,
        /// whose PartyFrom P1 is the region of the rest period in the break test and whose RM and
        /// FG locations are expected when the snapshot has no flow details.
        /// </summary>
        private void SeedLine()
        {
            foreach (var shift in new[] { ("EX1", "06:00", "14:00"), ("EX2", "14:00", "22:00"), ("EX3", "22:00", "06:00") })
            {
                genericMgr.Create(new ShiftDetail { Shift = shift.Item1, StartTime = shift.Item2, EndTime = shift.Item3, IsActive = true });
                genericMgr.Create(new ShiftMaster { Code = shift.Item1 });
            }
            genericMgr.Create(new FlowMaster { Code = "EX1", PartyFrom = "P1", LocationFrom = "RM", LocationTo = "FG" });
        }

        /// <summary>
        /// Builds a section plan of line EX1 whose ShiftQty is a fraction of a 480-minute shift;
        /// StartTime and WindowTime both begin at the start. With save false the plan is only
        /// passed in the list, as a run not yet stored.
        /// </summary>
        private MrpExSectionPlan SectionPlan(string section, int sequence, double shiftQty, double qty, double switchTime, DateTime startTime, bool save = true)
        {
            var plan = new MrpExSectionPlan
            {
                PlanVersion = planVersion, DateIndex = week, ProductLine = "EX1", Section = section, PlanNo = "P" + section, Sequence = sequence,
                PlanDate = startTime.Date, StartTime = startTime, WindowTime = startTime, ShiftType = ShiftType._3, MrpSpeed = 1, SpeedTimes = 1,
                Correction = 1, TurnQty = 1, ShiftQty = shiftQty, Qty = qty, SwitchTime = switchTime, CurrentSwitchTime = switchTime, ProductType = "C"
            };
            if (save) genericMgr.Create(plan);
            return plan;
        }

        /// <summary>
        /// The section must already be stored, since SectionId is read from its Id; Qty and PlanQty
        /// both take qty.
        /// </summary>
        private MrpExItemPlan ItemPlan(MrpExSectionPlan section, string item, double qty)
        {
            var itemPlan = new MrpExItemPlan
            {
                SectionId = section.Id, PlanVersion = planVersion, DateIndex = week, ProductLine = "EX1", Section = section.Section, Item = item,
                Sequence = 10, Qty = qty, PlanQty = qty, UnitCount = 10, RateQty = 1,
                DateTimeFrom = section.StartTime, DateTimeTo = section.StartTime.AddHours(4), EffectiveDate = section.StartTime.AddHours(4)
            };
            genericMgr.Create(itemPlan);
            return itemPlan;
        }

        /// <summary>
        /// Runs native SQL with positional ? parameters; Single throws unless exactly one row comes
        /// back.
        /// </summary>
        private object[] Row(string sql, params object[] values)
        {
            return genericMgr.FindAllWithNativeSql<object[]>(sql, values).Single();
        }

        [Fact]
        public void GetExPlanNo_JoinsTheWeekTheSequenceTheLineAndTheSection()
        {
            // "25" from the year, "07" from the week, 3 from the sequence, then line EX1 and
            // section S give "25073EX1S".
            Assert.Equal("25073EX1S", mrpMgr.GetExPlanNo(new MrpExSectionPlan { DateIndex = "2025-07", ProductLine = "EX1", Section = "S" }, 3));
        }

        [Fact]
        public void AdjustMrpExSectionPlanList_RecountsTheRunsAndLaysThemOnTheCalendarInTheirOrder()
        {
            SeedLine();
            // S1 is listed first but has the later sequence 20, while S2 has 10.
            MrpExSectionPlan s1 = SectionPlan("S1", 20, 0.5, 100, 30, monday.AddHours(6));
            MrpExSectionPlan s2 = SectionPlan("S2", 10, 0.25, 50, 0, monday.AddHours(10));
            MrpExItemPlan itemPlan = ItemPlan(s1, "A", 100);

            // The expected rows show the plans reordered by sequence, S2's plan number rebuilt
            // with run index 1, and its AdjustQty stored as 0.
            mrpMgr.AdjustMrpExSectionPlanList(new List<MrpExSectionPlan> { s1, s2 });

            // S2 comes first from the earliest start: a quarter shift, 120 minutes, makes 120. S1
            // follows for half a shift less its 30 switch minutes: 210, and so does its item.
            Assert.Equal(new object[] { 10, monday.AddHours(6), monday.AddHours(8), 120.0, 0.0, week.Substring(2, 2) + week.Substring(5, 2) + "1EX1S2" },
                Row("select Sequence, StartTime, WindowTime, Qty, AdjustQty, PlanNo from MRP_MrpExSectionPlan where Id = ?", s2.Id));
            // S1 starts at 08:00, where S2 ends; 30 switch minutes plus 210 of run fill half a
            // shift, 240 minutes, up to 12:00.
            Assert.Equal(new object[] { 20, monday.AddHours(8), monday.AddHours(12), 210.0 },
                Row("select Sequence, StartTime, WindowTime, Qty from MRP_MrpExSectionPlan where Id = ?", s1.Id));
            Assert.Equal(new object[] { 210.0, 10 }, Row("select Qty, Sequence from MRP_MrpExItemPlan where Id = ?", itemPlan.Id));
        }

        [Fact]
        public void AdjustMrpExSectionPlanList_GivesEachRunOfASectionItsOwnItemPlans()
        {
            SeedLine();
            MrpExSectionPlan first = SectionPlan("S1", 10, 0.5, 100, 0, monday.AddHours(6));
            // Same sequence 10 as first, so the expected result folds it into first: 0.5 + 0.25 of
            // 480 gives the 360 of first.
            MrpExSectionPlan merged = SectionPlan("S1", 10, 0.25, 50, 0, monday.AddHours(10));
            MrpExSectionPlan second = SectionPlan("S1", 20, 0.25, 50, 0, monday.AddHours(12));
            // Not stored and with no quantity; the expected result still gives it an item plan of
            // 120, a quarter shift.
            MrpExSectionPlan added = SectionPlan("S1", 30, 0.25, 0, 0, monday.AddHours(14), false);
            ItemPlan(first, "A", 100);
            ItemPlan(merged, "A", 50);
            ItemPlan(second, "A", 50);

            mrpMgr.AdjustMrpExSectionPlanList(new List<MrpExSectionPlan> { first, merged, second, added });

            // The 200 A of S1 are dealt over its runs by their length: 6, 2 and 2 hours. The run
            // merged into the first goes with its own item plan.
            Assert.Equal(new[] { (first.Id, 360.0), (second.Id, 120.0), (added.Id, 120.0) },
                genericMgr.FindAll<MrpExItemPlan>().OrderBy(p => p.SectionId).Select(p => (p.SectionId, p.Qty)));
        }

        [Fact]
        public void AdjustMrpExSectionPlanList_GoesOnAfterABreakFromItsEnd()
        {
            SeedLine();
            // A one-hour rest at noon on Monday in region P1, the PartyFrom of the seeded flow.
            genericMgr.Create(new WorkingCalendarView { Region = "P1", DateFrom = monday.AddHours(12), DateTo = monday.AddHours(13), Type = WorkingCalendarType.Rest });
            // 0.875 of 480 is 420 minutes of run from 06:00.
            MrpExSectionPlan plan = SectionPlan("S1", 10, 0.875, 100, 0, monday.AddHours(6));

            mrpMgr.AdjustMrpExSectionPlanList(new List<MrpExSectionPlan> { plan });

            // 420 minutes: 360 up to the break at noon, the last 60 after it.
            Assert.Equal(new object[] { monday.AddHours(6), monday.AddHours(14) }, Row("select StartTime, WindowTime from MRP_MrpExSectionPlan"));
        }

        [Fact]
        public void AdjustMrpExItemPlanList_StoresWhatTheTargetAddsToTheDemand()
        {
            MrpExItemPlan itemPlan = ItemPlan(SectionPlan("S1", 10, 0.5, 100, 0, monday.AddHours(6)), "A", 100);
            itemPlan.CorrectionQty = 10;
            itemPlan.CurrentQty = 150;

            // Expected AdjustQty 40 is CurrentQty 150 less Qty 100 less CorrectionQty 10.
            mrpMgr.AdjustMrpExItemPlanList(new List<MrpExItemPlan> { itemPlan });

            Assert.Equal(new object[] { 40.0, 150.0 }, Row("select AdjustQty, CurrentQty from MRP_MrpExItemPlan where Id = ?", itemPlan.Id));
        }

        /// <summary>
        /// Builds an unsaved shift plan lasting the given minutes: WindowTime is the start plus
        /// minutes and ShiftQty is minutes / 480, so 60 minutes give 0.125.
        /// </summary>
        private MrpExShiftPlan ShiftPlan(string shift, string section, string item, int sequence, double qty, DateTime startTime, double minutes)
        {
            return new MrpExShiftPlan
            {
                PlanVersion = planVersion, DateIndex = week, ProductLine = "EX1", PlanNo = "P" + section, Section = section, Item = item, Sequence = sequence,
                Qty = qty, RateQty = 1, UnitCount = 10, Speed = 1, ShiftType = 3, Shift = shift, PlanDate = startTime.Date,
                StartTime = startTime, WindowTime = startTime.AddMinutes(minutes), ShiftQty = minutes / 480
            };
        }

        [Fact]
        public void AdjustMrpExShiftPlan_UpdatesTheRowsAndChainsANewRunWithItsOrder()
        {
            // Speed 2 and 15 switch minutes for section S2 in this week; the expected new row
            // takes both.
            genericMgr.Create(new ProdLineExInstance { ProductLine = "EX1", Item = "S2", DateType = TimeUnit.Week, DateIndex = week, MrpSpeed = 2, SpeedTimes = 1, SwitchTime = 15 });
            MrpExShiftPlan existing = ShiftPlan("EX1", "S1", "A", 10, 80, monday.AddHours(6), 80);
            genericMgr.Create(existing);
            // Changed only in memory after storing; the call is expected to write 40 back.
            existing.Qty = 40;
            MrpExShiftPlan added = ShiftPlan("EX1", "S2", "B", 20, 60, DateTime.MinValue, 0);
            // No start time and no plan number; the expected number has "N" where GetExPlanNo puts
            // the sequence.
            added.PlanNo = null;

            mrpMgr.AdjustMrpExShiftPlan(new List<MrpExShiftPlan> { existing, added });

            Assert.Equal(40.0, genericMgr.FindAllWithNativeSql<double>("select Qty from MRP_MrpExShiftPlan where Id = ?", existing.Id).Single());
            // It starts where the run before it ends and takes 60 / 2 minutes at the speed of S2.
            string planNo = week.Substring(2, 2) + week.Substring(5, 2) + "NEX1S2";
            Assert.Equal(new object[] { planNo, monday.AddHours(6).AddMinutes(80), monday.AddHours(6).AddMinutes(110), 2.0, 15.0 },
                Row("select PlanNo, StartTime, WindowTime, Speed, SwitchTime from MRP_MrpExShiftPlan where Id = ?", added.Id));
            // Exactly one order is expected, for the new run only, with its number and times.
            MrpExOrder order = genericMgr.FindAll<MrpExOrder>().Single();
            Assert.Equal((planNo, OrderStatus.Create, "S2", week, added.StartTime, added.WindowTime),
                (order.PlanNo, order.Status, order.Section, order.DateIndex, order.StartTime, order.WindowTime));
        }

        [Fact]
        public void LoadVirtualProdLineExInstance_GivesTheResourceOfTheVirtualSection()
        {
            // The expected instance has all three lot sizes equal to the argument 5, speed 1 and
            // no switch time.
            ProdLineExInstance instance = mrpMgr.LoadVirtualProdLineExInstance(5);

            Assert.Equal((BusinessConstants.VIRTUALSECTION, 5.0, 5.0, 5.0, 1.0, 1.0, 0.0, ShiftType.Three),
                (instance.Item, instance.EconomicLotSize, instance.MinLotSize, instance.MaxLotSize, instance.MrpSpeed, instance.SpeedTimes, instance.SwitchTime, instance.ShiftType));
        }

        /// <summary>
        /// Section S of the plan date, a quarter shift with 30 switch minutes, makes 90 A in turns
        /// of 10; it is released from the snapshot of the orders.
        /// </summary>
        private void Release()
        {
            SeedLine();
            // A released order snapshot at snapTime, which the release reads.
            genericMgr.Create(new MrpSnapMaster { SnapTime = snapTime, Type = SnapType.Order, IsRelease = true });
            genericMgr.Create(new ProductType { Code = "C", Description = "Profile" });
            genericMgr.Create(new Item { Code = "A", Description = "Part A", Uom = "PC", UnitCount = 10 });
            // Flow detail of the snapshot; its Bom and locations are expected on the shift plan
            // row.
            genericMgr.Create(new MrpFlowDetail { SnapTime = snapTime, Flow = "EX1", ResourceGroup = ResourceGroup.EX, Item = "A", Bom = "A-BOM", LocationFrom = "RM", LocationTo = "FG" });
            // The section starts at midnight of the plan date, yet the expected shift plan starts
            // at 06:00, the start of EX1.
            ItemPlan(SectionPlan("S", 10, 0.25, 90, 30, planDate), "A", 90);

            mrpMgr.ReleaseExPlan("EX1", planVersion, planDate);
        }

        [Fact]
        public void ReleaseExPlan_MakesTheShiftPlansAndMastersOfTheDayWithTheirOrderAndReleasesTheWeek()
        {
            Release();

            // One master is expected, for shift EX1 alone, holding the release version stamped on
            // the shift plan.
            MrpExPlanMaster master = genericMgr.FindAll<MrpExPlanMaster>().Single();
            Assert.Equal(("EX1", planDate, "EX1", week, planVersion, true), (master.ProductLine, master.PlanDate, master.Shift, master.DateIndex, master.PlanVersion, master.IsActive));
            // The turns of the run are one row of the shift, from its start: 30 switch minutes and 90 A.
            Assert.Equal(new object[] { "PS", "A", "EX1", 10, 90.0, planDate.AddHours(6), planDate.AddHours(8), 30.0, "A-BOM", "RM", "FG", master.ReleaseVersion },
                Row("select PlanNo, Item, Shift, Sequence, Qty, StartTime, WindowTime, SwitchTime, Bom, LocationFrom, LocationTo, ReleaseVersion from MRP_MrpExShiftPlan"));
            // Section S gives plan number "P" + "S"; the order number is expected to equal it.
            MrpExOrder order = genericMgr.FindAll<MrpExOrder>().Single();
            Assert.Equal(("PS", "PS", OrderStatus.Create, "EX1", "S", planDate.AddHours(6), planDate.AddHours(8)),
                (order.PlanNo, order.ExOrderNo, order.Status, order.ProductLine, order.Section, order.StartTime, order.WindowTime));
            // The week itself is expected to be recorded as released with this plan version.
            MrpExDateIndex dateIndex = genericMgr.FindAll<MrpExDateIndex>().Single();
            Assert.Equal((week, planVersion, true), (dateIndex.DateIndex, dateIndex.PlanVersion, dateIndex.IsActive));
        }

        [Fact]
        public void ReleaseExPlan_WithoutFlowDetailsInTheSnapshot_TakesTheLocationsOfTheLine()
        {
            SeedLine();
            genericMgr.Create(new MrpSnapMaster { SnapTime = snapTime, Type = SnapType.Order, IsRelease = true });
            genericMgr.Create(new Item { Code = "A", Description = "Part A", Uom = "PC", UnitCount = 10 });
            // The virtual section also needs an item row here; Release seeds no such item.
            genericMgr.Create(new Item { Code = BusinessConstants.VIRTUALSECTION, Uom = "PC", UnitCount = 1 });
            ItemPlan(SectionPlan("S", 10, 0.25, 90, 30, planDate), "A", 90);
            // A virtual run of the same day with no quantity after the real one.
            SectionPlan(BusinessConstants.VIRTUALSECTION, 20, 0.25, 0, 0, planDate);

            mrpMgr.ReleaseExPlan("EX1", planVersion, planDate);

            // Both rows are expected to take RM and FG from the seeded flow master.
            Assert.Equal(new[] { ("A", "RM", "FG"), (BusinessConstants.VIRTUALSECTION, "RM", "FG") },
                genericMgr.FindAll<MrpExShiftPlan>().OrderBy(p => p.StartTime).Select(p => (p.Item, p.LocationFrom, p.LocationTo)));
        }

        [Fact]
        public void GetMrpExShiftPlanList_AndAdjustMrpExShiftPlanWorkingCalendar_FillTheReleasedShift()
        {
            Release();

            // 90 minutes of run plus 30 of switch is 120 of 480, a quarter shift.
            MrpExShiftPlan released = mrpMgr.GetMrpExShiftPlanList(planDate, "EX1").Single();
            // 90 minutes of run and 30 of switch need a quarter of the shift.
            Assert.Equal(("A", 0.25), (released.Item, released.CalShiftQty));

            mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(planDate, "EX1");

            // The rest of the shift, 6 hours, becomes a new row of 360 A.
            Assert.Equal(new[] { (10, 90.0, planDate.AddHours(6), planDate.AddHours(8), false), (20, 360.0, planDate.AddHours(8), planDate.AddHours(14), true) },
                mrpMgr.GetMrpExShiftPlanList(planDate, "EX1", "EX1").Select(p => (p.Sequence, p.Qty, p.StartTime, p.WindowTime, p.IsNew)));
            // The filler row is stored, not only returned.
            Assert.Equal(2, genericMgr.FindAllWithNativeSql<int>("select count(*) from MRP_MrpExShiftPlan where Shift = 'EX1'").Single());
        }

        [Fact]
        public void AdjustMrpExShiftPlanWorkingCalendar_OfTheWeek_LaysTheReleasedPlansFromTheWeekStart()
        {
            Release();

            // The week overload lays the released plans from Monday 00:00 instead of the plan
            // date.
            mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(week, "EX1");

            // Monday 00:00 falls in the night shift of Sunday; the run takes 120 minutes.
            Assert.Equal(new object[] { 10, "EX3", monday, monday.AddHours(2) }, Row("select Sequence, Shift, StartTime, WindowTime from MRP_MrpExShiftPlan"));
        }

        [Fact]
        public void AdjustMrpExShiftPlanWorkingCalendar_OfTheWeek_StartsAfterTheOtherRunsInProcess()
        {
            SeedLine();
            // An active date index marks the week as released.
            genericMgr.Create(new MrpExDateIndex { DateIndex = week, PlanVersion = planVersion, IsActive = true });
            MrpExShiftPlan running = ShiftPlan("EX1", "S1", "A", 10, 60, monday.AddHours(6), 60);
            // The running plan has number "PS1", matching the in-process order PS1 below.
            running.Status = MrpShiftPlanStatus.INP;
            genericMgr.Create(running);
            MrpExShiftPlan next = ShiftPlan("EX1", "S2", "B", 20, 60, monday.AddHours(7), 60);
            genericMgr.Create(next);
            genericMgr.Create(new MrpExOrder { PlanNo = "PS1", Status = OrderStatus.InProcess, DateIndex = week, PlanVersion = planVersion, ProductLine = "EX1" });
            // The next plan, "PS2", has an order that is only created.
            genericMgr.Create(new MrpExOrder { PlanNo = "PS2", Status = OrderStatus.Create, DateIndex = week, PlanVersion = planVersion, ProductLine = "EX1" });
            // Taken before the call so the expected start can be bounded by the time window around
            // it.
            DateTime before = DateTime.Now;

            mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(week, "EX1");

            // The only run in process is that of the running order, so the next one starts now.
            Assert.InRange(genericMgr.FindAllWithNativeSql<DateTime>("select StartTime from MRP_MrpExShiftPlan where Id = ?", next.Id).Single(), before, DateTime.Now);
        }

        [Fact]
        public void Adjustments_OnALineWithoutWorkingPeriods_KeepToThePlannedTimes()
        {
            // No shifts are seeded and the flow has no locations, so the line has no working
            // periods.
            genericMgr.Create(new FlowMaster { Code = "EX1", PartyFrom = "P1" });
            MrpExSectionPlan plan = SectionPlan("S1", 10, 0.5, 100, 0, monday.AddHours(6));

            mrpMgr.AdjustMrpExSectionPlanList(new List<MrpExSectionPlan> { plan });

            // The run is laid from its start without breaks: half a shift, 4 hours.
            Assert.Equal(new object[] { monday.AddHours(6), monday.AddHours(10) }, Row("select StartTime, WindowTime from MRP_MrpExSectionPlan"));

            genericMgr.Create(new MrpExDateIndex { DateIndex = week, PlanVersion = planVersion, IsActive = true });
            // Sequence 30 is expected to be renumbered to 10 while 06:00 to 07:00 is kept.
            MrpExShiftPlan shiftPlan = ShiftPlan("EX1", "S1", "A", 30, 60, monday.AddHours(6), 60);
            genericMgr.Create(shiftPlan);
            genericMgr.Create(new MrpExOrder { PlanNo = "PS1", Status = OrderStatus.Create, DateIndex = week, PlanVersion = planVersion, ProductLine = "EX1" });

            mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(week, "EX1");

            // The shift plans keep their times and are numbered again.
            Assert.Equal(new object[] { 10, monday.AddHours(6), monday.AddHours(7) }, Row("select Sequence, StartTime, WindowTime from MRP_MrpExShiftPlan"));
        }

        [Fact]
        public void AdjustMrpExShiftPlanWorkingCalendar_LeavesTheRestOfAnIdleShiftAndRefusesADateWithoutRelease()
        {
            SeedLine();
            // No quantity, starting at 09:00 and lasting 120 minutes.
            MrpExShiftPlan idle = ShiftPlan("EX1", "S1", "A", 10, 0, planDate.AddHours(9), 120);
            genericMgr.Create(idle);

            // The list overload is expected to move it to the start of EX1, 06:00, keeping its 120
            // minutes.
            mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(new List<MrpExShiftPlan> { idle });

            // Laid from the shift start; with no quantity in the shift nothing fills the rest of it.
            Assert.Equal(new object[] { planDate.AddHours(6), planDate.AddHours(8) }, Row("select StartTime, WindowTime from MRP_MrpExShiftPlan"));
            // No release exists for the plan date, so the date overload is expected to throw this
            // message.
            Assert.Equal("没有找到释放的生产单", Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(planDate, "EX1")).Message);
        }

        [Fact]
        public void Adjustments_TakeOneLineAndOneWeek()
        {
            // Plans of lines EX1 and EX2 in one call are expected to be refused.
            var twoLines = new List<MrpExSectionPlan> { new MrpExSectionPlan { ProductLine = "EX1", DateIndex = week }, new MrpExSectionPlan { ProductLine = "EX2", DateIndex = week } };
            Assert.Equal("不支持多条生产线同时调整", Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpExSectionPlanList(twoLines)).Message);
            var twoWeeks = new List<MrpExShiftPlan> { ShiftPlan("EX1", "S1", "A", 10, 10, monday, 10), ShiftPlan("EX1", "S1", "A", 20, 10, monday.AddDays(7), 10) };
            // Puts the second plan in the following week, so the list spans two weeks.
            twoWeeks[1].DateIndex = DateTimeHelper.GetWeekOfYear(monday.AddDays(7));
            Assert.Equal("不支持多周同时调整", Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpExShiftPlan(twoWeeks)).Message);
            // Neither refusal is expected to store any shift plan.
            Assert.Empty(genericMgr.FindAll<MrpExShiftPlan>());
        }

        [Fact]
        public void AdjustMrpExSectionPlanList_RefusesAReleasedWeek()
        {
            MrpExSectionPlan plan = SectionPlan("S1", 10, 0.5, 100, 0, monday.AddHours(6));
            // An active date index of this week and version makes the version released.
            genericMgr.Create(new MrpExDateIndex { DateIndex = week, PlanVersion = planVersion, IsActive = true });

            var e = Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpExSectionPlanList(new List<MrpExSectionPlan> { plan }));

            // The expected message embeds planVersion formatted with string.Format.
            Assert.Equal(string.Format("当前计划版本{0}已经释放,此计划版本不能调整.", planVersion), e.Message);
        }

        [Fact]
        public void AdjustMrpExShiftPlanWorkingCalendar_DoesNotMoveShiftPlansAcrossShifts()
        {
            // One plan in EX1 and one in EX2; no shifts are seeded, so the refusal is expected
            // from the list alone.
            var twoShifts = new List<MrpExShiftPlan> { ShiftPlan("EX1", "S1", "A", 10, 10, planDate.AddHours(6), 10), ShiftPlan("EX2", "S1", "A", 20, 10, planDate.AddHours(14), 10) };

            Assert.Equal("不能跨班调整", Assert.Throws<BusinessException>(() => mrpMgr.AdjustMrpExShiftPlanWorkingCalendar(twoShifts)).Message);
        }
    }
}
