/*
 * Integration tests that seed MRP data through genericMgr, call IMrpMgr.RunMrp or
 * RunMrpPurchasePlan, and read back the rows the run wrote under the new plan version. Each
 * scenario first builds a released snapshot and routes stamped with snapTime, plus a released
 * source plan whose ship plans carry the demand; the run then expands that demand along routes and
 * BOMs. The constructor fixes the new plan version, a snapshot an hour earlier, a source plan two
 * hours earlier and the week to plan. The Route, SourcePlan and Seed helpers must run before the
 * run call, and OfNewVersion filters results to the new version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.ORD;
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
    /// container and genericMgr come from TestBase; each test gets a fresh instance, so the
    /// readonly times below are fixed per test.
    /// </summary>
    public class MrpRunTests : TestBase
    {
        /// <summary>
        /// Resolved once in the constructor; every test goes through this manager.
        /// </summary>
        private readonly IMrpMgr mrpMgr;
        /// <summary>
        /// The user handed to each run call.
        /// </summary>
        private readonly User user = new User { Id = 7, FullName = "Planner" };
        private readonly DateTime today = DateTime.Today;
        /// <summary>
        /// Key of the MrpPlanMaster each run writes, read back with FindById, and the PlanVersion
        /// that OfNewVersion filters on.
        /// </summary>
        private readonly DateTime newPlanVersion;
        private readonly DateTime snapTime;
        private readonly DateTime sourcePlanVersion;
        /// <summary>
        /// The week planned by the EX and SEQ runs: next week, from its Monday.
        /// </summary>
        private readonly string week;
        /// <summary>
        /// First day of week, computed by DateTimeHelper; the EX and SEQ expectations are laid out
        /// from it.
        /// </summary>
        private readonly DateTime monday;

        public MrpRunTests()
        {
            mrpMgr = container.Resolve<IMrpMgr>();
            DateTime now = DateTime.Now;
            // Drops the sub-second ticks, e.g. 10:15:42.789 becomes 10:15:42, so the version is a
            // whole second and the two times derived from it are whole seconds too.
            newPlanVersion = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            // The snapshot the seeded routes, stock and orders are stamped with, one hour before
            // the new version.
            snapTime = newPlanVersion.AddHours(-1);
            // Two hours before the new version: the released plan whose ship plans are the demand
            // the run starts from.
            sourcePlanVersion = newPlanVersion.AddHours(-2);
            // Week index of the day seven days ahead, so the planned week always lies wholly in
            // the future.
            week = DateTimeHelper.GetWeekOfYear(today.AddDays(7));
            monday = DateTimeHelper.GetWeekIndexDateFrom(week);
        }

        /// <summary>
        /// Persists an MrpFlowDetail stamped with snapTime and valid from ten days ago to a year
        /// ahead, so it is in effect for every date the tests plan. leadTime defaults to 0 and
        /// mrpWeight to 1. The entity is returned so a test can change fields and call Update.
        /// </summary>
        private MrpFlowDetail Route(string flow, OrderType type, ResourceGroup resourceGroup, string item, string locationFrom, string locationTo, string bom = null, double leadTime = 0, double mrpWeight = 1)
        {
            var route = new MrpFlowDetail
            {
                SnapTime = snapTime, Flow = flow, Type = type, ResourceGroup = resourceGroup, Item = item, LocationFrom = locationFrom, LocationTo = locationTo,
                Bom = bom, LeadTime = leadTime, MrpWeight = mrpWeight, StartDate = today.AddDays(-10), EndDate = today.AddYears(1)
            };
            genericMgr.Create(route);
            return route;
        }

        private void ReleasedSnapshot()
        {
            // Marks the snapshot at snapTime as a released MRP snapshot; the planning tests call
            // this before a run.
            genericMgr.Create(new MrpSnapMaster { SnapTime = snapTime, Type = SnapType.MrpSnap, IsRelease = true });
        }

        private void SourcePlan(ResourceGroup resourceGroup, params MrpShipPlan[] shipPlans)
        {
            // Keyed by sourcePlanVersion, so this is called at most once per test.
            genericMgr.Create(new MrpPlanMaster { PlanVersion = sourcePlanVersion, ResourceGroup = resourceGroup, IsRelease = true, SnapTime = snapTime });
            foreach (MrpShipPlan shipPlan in shipPlans)
            {
                // Overwrites whatever version the caller set, so every passed ship plan belongs to
                // this source plan.
                shipPlan.PlanVersion = sourcePlanVersion;
                genericMgr.Create(shipPlan);
            }
        }

        /// <summary>
        /// P goes to the customer from FG; it is made on PL1 from 2 C each at RM, which come over
        /// TR1 from WH, where C is bought over PO1 with two days lead time.
        /// </summary>
        private DateTime SeedOrderNetwork()
        {
            ReleasedSnapshot();
            // Each route gets ResourceGroup.None; the routes chain CUST back to WH, where PO1 has
            // no from location.
            Route("DS1", OrderType.Distribution, ResourceGroup.None, "P", "FG", "CUST");
            // Production route PL1 uses BOM P, so the MrpBom below decides the C it consumes.
            Route("PL1", OrderType.Production, ResourceGroup.None, "P", "RM", "FG", "P");
            Route("TR1", OrderType.Transfer, ResourceGroup.None, "C", "WH", "RM");
            // LeadTime 48 with no from location; the purchase test expects the start two days
            // before the window, so 48 counts as hours here.
            Route("PO1", OrderType.Procurement, ResourceGroup.None, "C", null, "WH", null, 48);
            // RateQty 2: each P needs 2 C, which doubles the quantity on TR1 and PO1.
            genericMgr.Create(new MrpBom { Bom = "P", Item = "C", RateQty = 2, StartDate = today.AddDays(-10) });
            // Its description comes back as FlowDescription on the PurchasePlanMaster.
            genericMgr.Create(new FlowMaster { Code = "PO1", Description = "Supplier 1" });
            genericMgr.Create(new com.Daldezo.Entity.SCM.FlowStrategy { Flow = "PO1", IsCheckMrpDailyPlan = true });
            // Due three days out at 10:00; the transfer and purchase plans come back on due.Date,
            // without the hour.
            return today.AddDays(3).AddHours(10);
        }

        private IList<T> OfNewVersion<T>()
        {
            // Builds the HQL from the entity's type name, so T must be a mapped entity with a
            // PlanVersion property.
            return genericMgr.FindAll<T>("from " + typeof(T).Name + " where PlanVersion = ?", newPlanVersion);
        }

        [Fact]
        public void RunMrp_Order_WritesPurchaseAndTransferPlans()
        {
            DateTime due = SeedOrderNetwork();
            // One ship plan of 10 P on DS1 in an M source plan; the run below plans the Order
            // group from it.
            SourcePlan(ResourceGroup.M, new MrpShipPlan { Flow = "DS1", OrderType = OrderType.Distribution, Item = "P", LocationFrom = "FG", LocationTo = "CUST", StartTime = due, WindowTime = due, Qty = 10 });

            // Order run with no week argument.
            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.Order, null, user);

            // The master records the source plan, the snapshot it used, the group and the outcome.
            MrpPlanMaster master = genericMgr.FindById<MrpPlanMaster>(newPlanVersion);
            Assert.Equal((MessageType.Success, snapTime, sourcePlanVersion, ResourceGroup.Order), (master.Status, master.SnapTime, master.SourcePlanVersion, master.ResourceGroup));
            // A successful run leaves exactly one log line, which starts with the text checked
            // here.
            Assert.StartsWith("完成时间", OfNewVersion<MrpLog>().Single().Message);
            // Traced: 10 P shipped on DS1, 10 P made on PL1, times rate 2 gives 20 C moved on TR1
            // and 20 C bought on PO1.
            Assert.Equal(new[] { ("DS1", "P", 10.0), ("PL1", "P", 10.0), ("PO1", "C", 20.0), ("TR1", "C", 20.0) },
                OfNewVersion<MrpShipPlan>().Select(p => (p.Flow, p.Item, p.Qty)).OrderBy(p => p.Flow));

            TransferPlan transfer = OfNewVersion<TransferPlan>().Single();
            // Windowed on the demand date and tied back to the source plan version.
            Assert.Equal(("TR1", "C", 20.0, due.Date, sourcePlanVersion), (transfer.Flow, transfer.Item, transfer.Qty, transfer.WindowTime, transfer.SourcePlanVersion));
            Assert.Equal("TR1", OfNewVersion<TransferPlanMaster>().Single().Flow);
            PurchasePlan purchase = OfNewVersion<PurchasePlan>().Single();
            // Bought two days before the transfer to the line needs it.
            Assert.Equal(("PO1", "C", "WH", 20.0, due.AddDays(-2).Date, due.Date), (purchase.Flow, purchase.Item, purchase.LocationTo, purchase.Qty, purchase.StartTime, purchase.WindowTime));
            PurchasePlanMaster purchaseMaster = OfNewVersion<PurchasePlanMaster>().Single();
            // DateType Day: purchase plans are dated by day.
            Assert.Equal(("PO1", "Supplier 1", TimeUnit.Day), (purchaseMaster.Flow, purchaseMaster.FlowDescription, purchaseMaster.DateType));
        }

        [Fact]
        public void RunMrpPurchasePlan_RunsOnTheNewestReleasedMesPlan()
        {
            DateTime due = SeedOrderNetwork();
            // The source plan here is of the MES group, with 4 P wanted.
            SourcePlan(ResourceGroup.MES, new MrpShipPlan { Flow = "DS1", OrderType = OrderType.Distribution, Item = "P", LocationFrom = "FG", LocationTo = "CUST", StartTime = due, WindowTime = due, Qty = 4 });
            // An older released MES master one hour before the source plan; the run is expected to
            // pick the newer one.
            genericMgr.Create(new MrpPlanMaster { PlanVersion = sourcePlanVersion.AddHours(-1), ResourceGroup = ResourceGroup.MES, IsRelease = true });

            // Chooses the versions itself, so the test finds its master through SourcePlanVersion
            // instead of a known key.
            mrpMgr.RunMrpPurchasePlan(user);

            // The run writes an Order master from the MES plan.
            MrpPlanMaster master = genericMgr.FindAll<MrpPlanMaster>("from MrpPlanMaster where SourcePlanVersion = ?", sourcePlanVersion).Single();
            Assert.Equal((ResourceGroup.Order, MessageType.Success), (master.ResourceGroup, master.Status));
            PurchasePlan purchase = genericMgr.FindAll<PurchasePlan>().Single();
            // 4 P at rate 2 give 8 C, written under the run's own version.
            Assert.Equal(("C", 8.0, master.PlanVersion), (purchase.Item, purchase.Qty, purchase.PlanVersion));
        }

        [Fact]
        public void RunMrp_RecordsAMissingRouteOrAFailureOnThePlan()
        {
            ReleasedSnapshot();
            DateTime due = today.AddDays(3);
            // Routes that carry no MRP weight are no routes, nor is one into FG from no location,
            // whether or not it has extra target locations.
            foreach (string item in new[] { "P", "Q", "R", "S" })
            {
                // Every item leaves FG for the customer, so its demand lands at FG and needs a
                // route into FG.
                Route("DS" + item, OrderType.Distribution, ResourceGroup.None, item, "FG", "CUST");
            }
            Route("TRQ", OrderType.Transfer, ResourceGroup.None, "Q", "WH", "FG", mrpWeight: 0);
            Route("POR", OrderType.Procurement, ResourceGroup.None, "R", null, "FG", mrpWeight: 0);
            // S has two production routes into FG from no location; the first also names FG2 as an
            // extra target.
            MrpFlowDetail extraTo = Route("PLS1", OrderType.Production, ResourceGroup.None, "S", null, "FG", "S");
            extraTo.ExtraLocationTo = "FG2";
            genericMgr.Update(extraTo);
            Route("PLS2", OrderType.Production, ResourceGroup.None, "S", null, "FG", "S");
            SourcePlan(ResourceGroup.M, new[] { "P", "Q", "R", "S" }.Select(item => new MrpShipPlan { Flow = "DS" + item, OrderType = OrderType.Distribution, Item = item, LocationFrom = "FG", LocationTo = "CUST", StartTime = due, WindowTime = due, Qty = 10 }).ToArray());

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.Order, null, user);

            // One missing route makes the whole run end in Error, yet each item is still logged.
            Assert.Equal(MessageType.Error, genericMgr.FindById<MrpPlanMaster>(newPlanVersion).Status);
            // Splitting at the first comma keeps only the item and location part of each message,
            // dropping the demand type that follows.
            Assert.Equal(new[] { "P", "Q", "R", "S" }.Select(item => "没有找到物料" + item + "在库位FG的后继路线"),
                OfNewVersion<MrpLog>().Where(l => l.ErrorLevel == "Error").Select(l => l.Message.Split(',')[0]).OrderBy(m => m));

            // An EX run without a released plan of the week before fails; the failure is recorded too.
            DateTime exPlanVersion = newPlanVersion.AddSeconds(2);
            mrpMgr.RunMrp(exPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);
            Assert.Equal(MessageType.Error, genericMgr.FindById<MrpPlanMaster>(exPlanVersion).Status);
        }

        /// <summary>
        /// Part A is cut from section S (0.5 per A) on extrusion line EX1, which works three shifts
        /// and runs 1 a minute with 30 minutes to switch. 30 A are in stock and 10 in transit, 10
        /// is the safe stock; 100 A are wanted next Tuesday.
        /// </summary>
        private void SeedExtrusion()
        {
            ReleasedSnapshot();
            // EX1 makes A from RM into FG with BOM A, in the EX group.
            Route("EX1", OrderType.Production, ResourceGroup.EX, "A", "RM", "FG", "A");
            // 0.5 S per A, flagged as a section; the EX plans are made per section.
            genericMgr.Create(new MrpBom { Bom = "A", Item = "S", RateQty = 0.5, IsSection = true, StartDate = today.AddDays(-10) });
            // 30 A at FG, with 10 held as safe stock.
            genericMgr.Create(new InventoryBalance { SnapTime = snapTime, Item = "A", Location = "FG", Qty = 30, SafeStock = 10 });
            // 20 shipped, 10 received: 10 still in transit.
            genericMgr.Create(new TransitOrder { SnapTime = snapTime, Item = "A", ShippedQty = 20, ReceivedQty = 10 });
            genericMgr.Create(new Item { Code = "A", Description = "Part A", UnitCount = 1 });
            genericMgr.Create(new Item { Code = "S", Description = "Section S", UnitCount = 1 });
            // Its description is written as the section plan's Remark.
            genericMgr.Create(new ProductType { Code = "C", Description = "Profile" });
            // PartyFrom P1 is the region the rest calendars below match on.
            genericMgr.Create(new FlowMaster { Code = "EX1", PartyFrom = "P1" });
            // Speed 1 a minute, 30 minutes switch, lowest priority Min and quota 1 make EX1 the
            // only line for S in the plain case.
            genericMgr.Create(new ProdLineExInstance { ProductLine = "EX1", Item = "S", DateType = TimeUnit.Week, DateIndex = week, ApsPriority = ApsPriorityType.Min, Quota = 1, Correction = 1, MrpSpeed = 1, SpeedTimes = 1, SwitchTime = 30, MaxLotSize = 10, ShiftType = ShiftType._3, ProductType = "C" });
            // Three 8-hour shifts cover the whole day, so a quarter shift is 120 minutes.
            genericMgr.Create(new ShiftDetail { Shift = "EX1", StartTime = "00:00", EndTime = "08:00", IsActive = true });
            genericMgr.Create(new ShiftDetail { Shift = "EX2", StartTime = "08:00", EndTime = "16:00", IsActive = true });
            genericMgr.Create(new ShiftDetail { Shift = "EX3", StartTime = "16:00", EndTime = "00:00", IsActive = true });
            // Released EX plan of the week before the planned one, which an EX run requires.
            genericMgr.Create(new MrpPlanMaster { PlanVersion = sourcePlanVersion.AddHours(-1), ResourceGroup = ResourceGroup.EX, IsRelease = true, DateIndex = DateTimeHelper.GetWeekOfYear(monday.AddDays(-7)) });
            // Tuesday 10:00 of the planned week.
            DateTime tuesday = monday.AddDays(1).AddHours(10);
            // The demand is 100 A on EX1 itself, in an M source plan.
            SourcePlan(ResourceGroup.M, new MrpShipPlan { Flow = "EX1", OrderType = OrderType.Production, Item = "A", LocationFrom = "RM", LocationTo = "FG", StartTime = tuesday, WindowTime = tuesday, Qty = 100 });
        }

        [Fact]
        public void RunMrp_Ex_WritesSectionAndItemPlansOfTheWeek()
        {
            SeedExtrusion();

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            Assert.Equal(MessageType.Success, genericMgr.FindById<MrpPlanMaster>(newPlanVersion).Status);
            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            // Sequence 10, and the Remark comes from product type C.
            Assert.Equal(("EX1", "S", "Section S", "Profile", week, 10), (section.ProductLine, section.Section, section.SectionDescription, section.Remark, section.DateIndex, section.Sequence));
            // Characters 3-4 and 6-7 of the week index, then 1, the line and the section.
            Assert.Equal(week.Substring(2, 2) + week.Substring(5, 2) + "1EX1S", section.PlanNo);
            // The week is laid out on the line's shifts from Monday 07:45.
            Assert.Equal((monday.AddHours(7.75), monday.AddHours(9.75)), (section.StartTime, section.WindowTime));
            MrpExItemPlan itemPlan = OfNewVersion<MrpExItemPlan>().Single();
            // The item plan points at its section and is dated on the week's Monday.
            Assert.Equal(("A", section.Id, 10, monday), (itemPlan.Item, itemPlan.SectionId, itemPlan.Sequence, itemPlan.PlanDate));
            // The item plan is in effect within the window of its section.
            object[] window = genericMgr.FindAllWithNativeSql<object[]>("select DateTimeFrom, DateTimeTo, EffectiveDate from MRP_MrpExItemPlan where Id = ?", itemPlan.Id).Single();
            Assert.Equal(new object[] { section.StartTime, section.WindowTime, section.WindowTime }, window);
        }

        [Fact]
        public void RunMrp_Ex_TakesALineWithoutShiftSettingAsThreeShifts()
        {
            SeedExtrusion();
            ProdLineExInstance instance = genericMgr.FindAll<ProdLineExInstance>().Single();
            // No shift type set.
            instance.ShiftType = 0;
            genericMgr.Update(instance);

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            // Same layout as ShiftType._3: one quarter shift of 120 minutes from 07:45.
            Assert.Equal((monday.AddHours(7.75), monday.AddHours(9.75), 0.25), (section.StartTime, section.WindowTime, section.ShiftQty));
        }

        [Fact]
        public void RunMrp_Ex_SkipsTheRestPeriodsOfTheLine()
        {
            SeedExtrusion();
            // Rest for region P1, EX1's PartyFrom, from Monday 00:00 to Tuesday 00:00.
            genericMgr.Create(new WorkingCalendarView { Region = "P1", DateFrom = monday, DateTo = monday.AddDays(1), Type = WorkingCalendarType.Rest });

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            // Monday is a day of rest: the run waits for Tuesday's first shift.
            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            // Tuesday 00:00 is the start of the first shift, and 120 minutes end at 02:00.
            Assert.Equal((monday.AddDays(1), monday.AddDays(1).AddHours(2)), (section.StartTime, section.WindowTime));
        }

        [Fact]
        public void RunMrp_Ex_GoesOnAfterABreakFromItsStart()
        {
            SeedExtrusion();
            // A one-hour rest from 08:00 to 09:00 on Monday.
            genericMgr.Create(new WorkingCalendarView { Region = "P1", DateFrom = monday.AddHours(8), DateTo = monday.AddHours(9), Type = WorkingCalendarType.Rest });

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            // 15 of the 120 minutes before the break at 08:00, the other 105 after it.
            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            // Traced: 07:45 to 08:00 is 15 minutes, the break pushes the rest to 09:00, and 105
            // more minutes end at 10:45.
            Assert.Equal((monday.AddHours(7.75), monday.AddHours(10.75)), (section.StartTime, section.WindowTime));
        }

        [Fact]
        public void RunMrp_Ex_NetsDemandAgainstStockAndTransitAndRoundsToQuarterShifts()
        {
            SeedExtrusion();

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            // 100 wanted, 30 in stock and 10 in transit, 10 kept safe: 70 A, 35 S.
            MrpExPlan exPlan = OfNewVersion<MrpExPlan>().Single();
            // InvQty 40 = 30 stock + 10 transit; NetQty 70 = 100 - 40 + 10 safe; SectionQty 35 =
            // 70 x 0.5.
            Assert.Equal(("S", 40.0, 70.0, 35.0), (exPlan.Section, exPlan.InvQty, exPlan.NetQty, exPlan.SectionQty));
            Assert.Equal(70.0, OfNewVersion<MrpExItemPlan>().Single().Qty);
            // 35 minutes of run and 30 of switch make a quarter shift of 120 minutes: 90 S.
            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            // AdjustQty 55 is what lifts 35 to the 90 S that 120 minutes less 30 switch yield at 1
            // a minute.
            Assert.Equal((35.0, 55.0, 90.0), (section.Qty, section.AdjustQty, section.TotalQty));
        }

        [Fact]
        public void RunMrp_Ex_WorkTheMinLineCannotTakeGoesToTheStockLinesByQuota()
        {
            SeedExtrusion();
            // EX2 and EX3 stand by for S at quotas 3 and 1; EX1 and EX3 have no hours left up to the week's end.
            foreach (var line in new[] { ("EX2", 3.0), ("EX3", 1.0) })
            {
                genericMgr.Create(new FlowMaster { Code = line.Item1, PartyFrom = "P1" });
                // Stock priority lines for the same section and week, otherwise set up like EX1.
                genericMgr.Create(new ProdLineExInstance { ProductLine = line.Item1, Item = "S", DateType = TimeUnit.Week, DateIndex = week, ApsPriority = ApsPriorityType.Stock, Quota = line.Item2, Correction = 1, MrpSpeed = 1, SpeedTimes = 1, SwitchTime = 30, MaxLotSize = 10, ShiftType = ShiftType._3, ProductType = "C" });
            }
            foreach (string line in new[] { "EX1", "EX3" })
            {
                // Keyed by Flow, not Region, so only EX1 and EX3 rest, from yesterday through the
                // end of the planned week.
                genericMgr.Create(new WorkingCalendarView { Flow = line, DateFrom = today.AddDays(-1), DateTo = monday.AddDays(7), Type = WorkingCalendarType.Rest });
            }

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            // The 35 S go 3:1 to EX2 and EX3, and what EX3 cannot make goes to EX2 too: a quarter shift there.
            Assert.Equal(new[] { ("EX1", 35.0, 0.0, 0.0), ("EX2", 26.25, 0.0, 90.0), ("EX3", 8.75, 0.0, 0.0) },
                OfNewVersion<MrpExSectionPlan>().Select(p => (p.ProductLine, p.Qty, p.CorrectionQty, p.TotalQty)).OrderBy(p => p.Item1));
        }

        [Fact]
        public void RunMrp_Ex_TheSectionLastOnTheLineInTheReleasedPlanGoesFirstWithoutSwitch()
        {
            SeedExtrusion();
            // The released plan of this week ends with S on EX1 before Monday; T runs past Monday
            // and U is of a later plan version.
            DateTime released = sourcePlanVersion.AddHours(-1);
            // S and T are of the released EX version and the week before; U is at
            // sourcePlanVersion.
            foreach (var old in new[] { (released, "S", monday.AddDays(-2)), (released, "T", monday.AddHours(1)), (sourcePlanVersion, "U", monday.AddHours(-1)) })
            {
                genericMgr.Create(new MrpExSectionPlan { PlanVersion = old.Item1, DateIndex = DateTimeHelper.GetWeekOfYear(monday.AddDays(-7)), ProductLine = "EX1", Section = old.Item2, WindowTime = old.Item3 });
            }

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            // No switch: the 35 S round up to a quarter shift of 120.
            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            // Economic, with no switch: the whole 120 minutes at 1 a minute give 120 S.
            Assert.Equal((true, 0.0, 120.0), (section.IsEconomic, section.CurrentSwitchTime, section.TotalQty));
        }

        [Fact]
        public void RunMrp_Ex_LaysTheRunOnPastACalendarWithNoWorkLeft()
        {
            SeedExtrusion();
            // Rest for P1 from five days before Monday to 31 days after it.
            genericMgr.Create(new WorkingCalendarView { Region = "P1", DateFrom = monday.AddDays(-5), DateTo = monday.AddDays(31), Type = WorkingCalendarType.Rest });

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.EX, week, user);

            // The line rests through the month read: the run is laid out from Monday 07:45 all the same.
            MrpExSectionPlan section = OfNewVersion<MrpExSectionPlan>().Single();
            Assert.Equal((monday.AddHours(7.75), monday.AddHours(9.75), 0.25), (section.StartTime, section.WindowTime, section.ShiftQty));
        }

        /// <summary>
        /// B is finished on machine M1 (route R1 of the routing group) from C, which is bought,
        /// and goes to the customer; 1000 B are in stock. 60 B are wanted next Tuesday.
        /// </summary>
        private DateTime SeedFinishing()
        {
            Route("DS1", OrderType.Distribution, ResourceGroup.None, "B", "FG", "CUST");
            // R1 is in the Route group, on machine M1, with 10 to a unit.
            MrpFlowDetail r1 = Route("R1", OrderType.Production, ResourceGroup.Route, "B", "RM", "FG", "B");
            r1.Machine = "M1";
            r1.UnitCount = 10;
            genericMgr.Update(r1);
            Route("PO1", OrderType.Procurement, ResourceGroup.None, "C", null, "RM");
            genericMgr.Create(new MrpBom { Bom = "B", Item = "C", RateQty = 1, StartDate = today.AddDays(-10) });
            // 1000 B in stock, safe stock 5 and a maximum high enough not to bind.
            genericMgr.Create(new InventoryBalance { SnapTime = snapTime, Item = "B", Location = "FG", Qty = 1000, SafeStock = 5, MaxStock = 100000 });
            // One day instance of M1 for each of the 26 days from today, with two shifts of 10
            // each.
            for (int i = 0; i <= 25; i++)
            {
                genericMgr.Create(new MachineInstance { Code = "M1", DateType = TimeUnit.Day, DateIndex = today.AddDays(i).ToString("yyyy-MM-dd"), Island = "I1", IslandQty = 2, Qty = 1, ShiftQuota = 10, ShiftPerDay = 2, ShiftType = ShiftType._3, MachineType = MachineType.Product });
            }
            // Two 8-hour shifts, 06:00 to 14:00 and 14:00 to 22:00, give the shift plans their
            // start times.
            genericMgr.Create(new ShiftDetail { Shift = "FI1", StartTime = "06:00", EndTime = "14:00", IsActive = true });
            genericMgr.Create(new ShiftDetail { Shift = "FI2", StartTime = "14:00", EndTime = "22:00", IsActive = true });
            DateTime tuesday = monday.AddDays(1).AddHours(10);
            // The latest demand bounds the days planned and the machines read.
            foreach (var order in new[] { (1, tuesday, 60.0), (2, today.AddDays(20), 5.0) })
            {
                // Independent sales demand on DS1 from FG; the second order, 20 days out,
                // stretches the horizon.
                genericMgr.Create(new ActiveOrder { SnapTime = snapTime, IsIndepentDemand = true, Flow = "DS1", OrderType = OrderType.Distribution, Item = "B", LocationFrom = "FG", LocationTo = "CUST", OrderDetId = order.Item1, StartTime = order.Item2, WindowTime = order.Item2, DemandQty = order.Item3 });
            }
            return tuesday;
        }

        [Fact]
        public void RunMrp_Seq_WritesFinishingPlans()
        {
            DateTime tuesday = SeedFinishing();

            // The SEQ run is handed snapTime as its source version.
            mrpMgr.RunMrp(newPlanVersion, snapTime, ResourceGroup.SEQ, week, user);

            Assert.Equal(MessageType.Success, genericMgr.FindById<MrpPlanMaster>(newPlanVersion).Status);
            IList<MrpFiPlan> fiPlans = OfNewVersion<MrpFiPlan>();
            // One finishing plan a day, from the planned week's Monday through today + 19.
            Assert.Equal(Enumerable.Range(0, 19 - (monday - today).Days + 1).Select(i => monday.AddDays(i)), fiPlans.Select(p => p.PlanDate).OrderBy(d => d));
            MrpFiPlan tuesdayPlan = fiPlans.Single(p => p.PlanDate == tuesday.Date);
            // The 60 B wanted are planned in full; TotalQty 20 is the two shifts of 10, and the
            // 1000 in stock are reported as InvQty.
            Assert.Equal(("R1", "M1", 60.0, 20.0, 1000.0), (tuesdayPlan.ProductLine, tuesdayPlan.Machine, tuesdayPlan.Qty, tuesdayPlan.TotalQty, tuesdayPlan.InvQty));
            // The day's output is dealt over the machine's two shifts in units of 10.
            var shifts = genericMgr.FindAll<MrpFiShiftPlan>("from MrpFiShiftPlan where PlanVersion = ? and PlanDate = ? order by Shift", new object[] { newPlanVersion, tuesday.Date });
            // Each shift gets 10 with sequence 10, starting at its shift start on the day.
            Assert.Equal(new[] { ("FI1", 10.0, 10, tuesday.Date.AddHours(6)), ("FI2", 10.0, 10, tuesday.Date.AddHours(14)) },
                shifts.Select(s => (s.Shift, s.Qty, s.Sequence, s.StartTime)));
            // With rate 1, a procurement ship plan of 60 C is written on PO1.
            Assert.Contains(OfNewVersion<MrpShipPlan>(), p => p.Flow == "PO1" && p.Qty == 60);
        }

        [Fact]
        public void RunMrp_Seq_AnUnroutedItemIsLoggedAndTheRestIsStillFinished()
        {
            DateTime tuesday = SeedFinishing();
            // An MrpPlan for Z, which has no route out of FG, created without a plan version.
            genericMgr.Create(new MrpPlan { Flow = "DS2", OrderType = OrderType.Distribution, Item = "Z", Location = "FG", PlanDate = tuesday.Date, LeftQty = 7 });

            mrpMgr.RunMrp(newPlanVersion, snapTime, ResourceGroup.SEQ, week, user);

            // Compared in full, demand type included.
            Assert.Contains(genericMgr.FindAll<MrpLog>("from MrpLog where PlanVersion = ?", newPlanVersion), l => l.Message == "没有找到物料Z在库位FG的后继路线,需求类型M");
            // B's Tuesday plan is still 60 despite the logged error.
            Assert.Equal(60.0, OfNewVersion<MrpFiPlan>().Single(p => p.PlanDate == tuesday.Date).Qty);
        }

        [Fact]
        public void RunMrp_Mi_WritesTheMiPlansOfTheDemandInWholeBatches()
        {
            // Q, made on mixing line MI1, is discontinued for P: 10 P a batch, 2 minutes each.
            genericMgr.Create(new FlowMaster { Code = "MI1", Type = OrderType.Production, ResourceGroup = ResourceGroup.MI, IsActive = true, LocationFrom = "RM", LocationTo = "FG" });
            // UnitCount 10 is the batch the quantity is rounded up to.
            genericMgr.Create(new FlowDetail { Flow = "MI1", Item = "P", Bom = "P", UnitCount = 10, BatchSize = 1, Sequence = 10, MrpWeight = 1, StartDate = today.AddDays(-10) });
            // Released MRP snapshot at snapTime, taken from the flow just created.
            mrpMgr.GenMrpSnapShot(snapTime, user, true, SnapType.MrpSnap);
            // Demand for the old item Q is planned as P.
            genericMgr.Create(new ItemDiscontinue { OldItem = "Q", Item = "P" });
            // WorkHour 2 per batch, and P's unit KG is copied to the plan.
            genericMgr.Create(new Item { Code = "P", Uom = "KG", WorkHour = 2 });
            genericMgr.Create(new com.Daldezo.Entity.SYS.EntityPreference { Id = (int)com.Daldezo.Entity.SYS.EntityPreference.CodeEnum.MrpTaktTime, Value = "30" });
            DateTime day = today.AddDays(2);
            // 95 Q two days ahead on MI1.
            SourcePlan(ResourceGroup.M, new MrpShipPlan { Flow = "MI1", OrderType = OrderType.Production, Item = "Q", LocationFrom = "RM", LocationTo = "FG", StartTime = day, WindowTime = day, Qty = 95 });

            mrpMgr.RunMrp(newPlanVersion, sourcePlanVersion, ResourceGroup.MI, week, user);

            // The 95 Q wanted are made as P, rounded up to 10 batches of 10.
            MrpMiPlan plan = genericMgr.FindAll<MrpMiPlan>("from MrpMiPlan").Single();
            // 95 + AdjustQty 5 = 100, which is 10 batches of 10 (CurrentCheQty).
            Assert.Equal(("MI1", "P", day, newPlanVersion, "KG", 95.0, 5.0, 10.0), (plan.ProductLine, plan.Item, plan.PlanDate, plan.PlanVersion, plan.Uom, plan.Qty, plan.AdjustQty, plan.CurrentCheQty));
            // 20 of the 1350 minutes of the three days are used: no shortage.
            Assert.DoesNotContain(OfNewVersion<MrpLog>(), l => l.Message.Contains("产能不足"));
        }
    }
}
