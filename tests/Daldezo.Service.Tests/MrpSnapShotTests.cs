/*
 * Integration tests of the snapshot side of IMrpMgr. GenMrpSnapShot copies active routes,
 * available stock, open transit notices, open orders, machine and extrusion line instances and
 * work calendars into rows stamped with one snapshot time, and records the outcome on
 * MrpSnapMaster and MrpSnapLog. GenMachineInstance and SnapLocationDetail are called directly as
 * well. SeedPlant builds a small plant with rows that should and should not be taken, and
 * AtSnapTime reads back by snapshot time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.ORD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Service.MRP;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    /// <summary>
    /// container and genericMgr come from TestBase; each test gets a fresh instance.
    /// </summary>
    public class MrpSnapShotTests : TestBase
    {
        private readonly IMrpMgr mrpMgr;
        private readonly DateTime snapTime;
        private readonly DateTime today = DateTime.Today;

        public MrpSnapShotTests()
        {
            mrpMgr = container.Resolve<IMrpMgr>();
            DateTime now = DateTime.Now;
            // Whole seconds, e.g. 10:15:42.789 becomes 10:15:42; this is the key of MrpSnapMaster
            // read with FindById.
            snapTime = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// An extrusion line EX1 making A into FG, a finishing flow ML1 on machine M1, an inactive
        /// flow; stock, a notice in transit, a sales order, the machine and a line exception.
        /// </summary>
        private void SeedPlant()
        {
            // EX1 has halt time 3 and trial time 1; its lead time comes from the FlowStrategy
            // below.
            genericMgr.Create(new FlowMaster { Code = "EX1", Type = OrderType.Production, ResourceGroup = ResourceGroup.EX, IsActive = true, PartyFrom = "P1", LocationFrom = "RM", LocationTo = "FG", HaltTime = 3, TrialTime = 1 });
            // Safe 5 and maximum 50 reappear on A's inventory balance.
            genericMgr.Create(new FlowDetail { Flow = "EX1", Item = "A", StartDate = today.AddDays(-10), SafeStock = 5, MaxStock = 50, MrpWeight = 1 });
            genericMgr.Create(new com.Daldezo.Entity.SCM.FlowStrategy { Flow = "EX1", LeadTime = 8 });
            // ML1 has no from location; its detail ties it to machine M1.
            genericMgr.Create(new FlowMaster { Code = "ML1", Type = OrderType.Production, ResourceGroup = ResourceGroup.ML, IsActive = true, LocationTo = "FG2" });
            genericMgr.Create(new FlowDetail { Flow = "ML1", Item = "B", Machine = "M1", StartDate = today.AddDays(-10) });
            // Inactive, so its route is left out of the snapshot.
            genericMgr.Create(new FlowMaster { Code = "OLD", Type = OrderType.Production, ResourceGroup = ResourceGroup.EX, IsActive = false });
            genericMgr.Create(new FlowDetail { Flow = "OLD", Item = "A", StartDate = today.AddDays(-10) });

            // 10 + 5 = 15 A available at FG; the frozen 100 do not count.
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "FG", Qty = 10 });
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "FG", Qty = 5 });
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "FG", Qty = 100, IsFreeze = true });
            genericMgr.Create(new LocationLotDetail { Item = "B", Location = "FG2", Qty = 3 });
            // Open notice with 20 shipped and 5 received; the closed one below is skipped.
            genericMgr.Create(new IpDetail { Item = "A", Qty = 20, ReceivedQty = 5 });
            genericMgr.Create(new IpDetail { Item = "A", Qty = 7, ReceivedQty = 7, IsClose = true });
            // Submitted sales order: 30 ordered less 10 shipped leaves 20 demand.
            genericMgr.Create(new OrderMaster { OrderNo = "SO1", Flow = "DS1", Type = OrderType.Distribution, Status = OrderStatus.Submit, PartyTo = "C1", LocationFrom = "FG", StartTime = today, WindowTime = today.AddDays(3) });
            genericMgr.Create(new OrderDetail { OrderNo = "SO1", Item = "A", OrderedQty = 30, ShippedQty = 10 });
            // Complete, so it yields no active order.
            genericMgr.Create(new OrderMaster { OrderNo = "PO1", Type = OrderType.Procurement, Status = OrderStatus.Complete });
            genericMgr.Create(new OrderDetail { OrderNo = "PO1", Item = "A", OrderedQty = 30 });

            genericMgr.Create(new Island { Code = "I1", Qty = 4, Description = "Island 1", Region = "R1" });
            // Machine M1 on island I1 (Qty 4); ShiftPerDay 3 and ShiftType._2 are both set here.
            genericMgr.Create(new Machine { Code = "M1", Island = "I1", Qty = 2, ShiftPerDay = 3, ShiftType = ShiftType._2, StartDate = today.AddDays(-1), EndDate = today.AddYears(4) });
            genericMgr.Create(new ProdLineEx { ProductLine = "EX1", Item = "A", Quota = 1, MrpSpeed = 60, StartDate = today.AddDays(-1), EndDate = today.AddYears(4) });
        }

        private IList<T> AtSnapTime<T>()
        {
            // HQL by type name, so T must be mapped with a SnapTime property.
            return genericMgr.FindAll<T>("from " + typeof(T).Name + " where SnapTime = ?", snapTime);
        }

        [Fact]
        public void GenMrpSnapShot_TakesRoutesStockOrdersAndCalendars()
        {
            SeedPlant();

            // Passing true gives a released master, as asserted below.
            mrpMgr.GenMrpSnapShot(snapTime, new User { Id = 7, FullName = "Planner" }, true, SnapType.Automatic);

            MrpSnapMaster master = genericMgr.FindById<MrpSnapMaster>(snapTime);
            Assert.Equal(MessageType.Info, master.Status);
            Assert.True(master.IsRelease);
            Assert.Equal("Planner", master.CreateUserName);
            Assert.StartsWith("完成时间", AtSnapTime<MrpSnapLog>().Single().Message);

            IList<MrpFlowDetail> flowDetails = AtSnapTime<MrpFlowDetail>();
            Assert.Equal(new[] { "EX1", "ML1" }, flowDetails.Select(f => f.Flow).OrderBy(f => f));
            MrpFlowDetail ex = flowDetails.Single(f => f.Flow == "EX1");
            // LeadTime 8 from the flow strategy and HaltTime 3 from the flow master.
            Assert.Equal(("RM", "FG", 8.0, 3.0, ResourceGroup.EX), (ex.LocationFrom, ex.LocationTo, ex.LeadTime, ex.HaltTime, ex.ResourceGroup));

            InventoryBalance a = AtSnapTime<InventoryBalance>().Single(b => b.Item == "A");
            Assert.Equal(("FG", 15.0, 5.0, 50.0), (a.Location, a.Qty, a.SafeStock, a.MaxStock));
            TransitOrder transit = AtSnapTime<TransitOrder>().Single();
            Assert.Equal((20.0, 5.0), (transit.ShippedQty, transit.ReceivedQty));
            ActiveOrder active = AtSnapTime<ActiveOrder>().Single();
            // 30 ordered - 10 shipped = 20, from the order's FG location, as independent demand.
            Assert.Equal(("DS1", "FG", 20.0, true), (active.Flow, active.LocationFrom, active.DemandQty, active.IsIndepentDemand));

            IList<MachineInstance> machineInstances = genericMgr.FindAll<MachineInstance>();
            Assert.Equal(90, machineInstances.Count);
            // Every instance belongs to ML1, the flow using M1; IslandQty is 4 and ShiftPerDay 2,
            // though the machine was given 3.
            Assert.All(machineInstances, m => Assert.Equal(("ML1", 4.0, 2), (m.Flow, m.IslandQty, m.ShiftPerDay)));
            Assert.Equal(90, genericMgr.FindAll<ProdLineExInstance>().Count);

            IList<WorkCalendar> workCalendars = genericMgr.FindAll<WorkCalendar>();
            Assert.Equal(87, workCalendars.Count);
            // Calendars are written only for the EX line.
            Assert.All(workCalendars, w => Assert.Equal(("EX1", ResourceGroup.EX), (w.Flow, w.ResourceGroup)));
            DateTime nextMonth = today.AddMonths(1);
            WorkCalendar month = workCalendars.Single(w => w.DateType == TimeUnit.Month && w.DateIndex == nextMonth.ToString("yyyy-MM"));
            // Compared to six decimal places.
            Assert.Equal(DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month) - 4, month.UpTime, 6);
        }

        [Fact]
        public void GenMrpSnapShot_MrpSnapTakesStockAndTransitInTheDatabase()
        {
            SeedPlant();

            // Not released, and of the MrpSnap type.
            mrpMgr.GenMrpSnapShot(snapTime, new User { Id = 7, FullName = "Planner" }, false, SnapType.MrpSnap);

            Assert.Equal(MessageType.Info, genericMgr.FindById<MrpSnapMaster>(snapTime).Status);
            InventoryBalance a = AtSnapTime<InventoryBalance>().Single(b => b.Item == "A");
            Assert.Equal((15.0, 5.0, 50.0), (a.Qty, a.SafeStock, a.MaxStock));
            Assert.Equal(3.0, AtSnapTime<InventoryBalance>().Single(b => b.Item == "B").Qty);
            Assert.Equal(20.0, AtSnapTime<TransitOrder>().Single().ShippedQty);
            // This snapshot type writes no active orders.
            Assert.Empty(AtSnapTime<ActiveOrder>());
        }

        [Fact]
        public void GenMrpSnapShot_RecordsAFailureAsAnError()
        {
            SeedPlant();
            // A machine with no code makes the snapshot fail.
            genericMgr.Create(new Machine { Code = null, StartDate = today.AddDays(-1), EndDate = today.AddYears(1) });

            mrpMgr.GenMrpSnapShot(snapTime, new User { Id = 7, FullName = "Planner" }, true, SnapType.Automatic);

            Assert.Equal(MessageType.Error, genericMgr.FindById<MrpSnapMaster>(snapTime).Status);
            // The failure adds an Error log next to the Info one.
            Assert.Equal(new[] { "Error", "Info" }, AtSnapTime<MrpSnapLog>().Select(l => l.ErrorLevel).OrderBy(l => l));
        }

        [Fact]
        public void GenMachineInstance_CreatesUpdatesAndRemovesInstances()
        {
            genericMgr.Create(new Island { Code = "I1", Qty = 4 });
            var m1 = new Machine { Code = "M1", Island = "I1", Qty = 2, ShiftPerDay = 2, ShiftType = ShiftType._3, StartDate = today.AddDays(-1), EndDate = today.AddYears(4) };
            var m2 = new Machine { Code = "M2", Island = "I1", Qty = 1, ShiftPerDay = 2, StartDate = today.AddDays(-1), EndDate = today.AddYears(4) };
            genericMgr.Create(m1);
            genericMgr.Create(m2);
            // Only M2 is on a flow, so only its instances carry ML1.
            var flowDetails = new List<MrpFlowDetail> { new MrpFlowDetail { Flow = "ML1", ResourceGroup = ResourceGroup.ML, Machine = "M2" } };

            mrpMgr.GenMachineInstance(snapTime, flowDetails);

            IList<MachineInstance> instances = genericMgr.FindAll<MachineInstance>();
            Assert.Equal(180, instances.Count);
            // A machine without a shift type works three shifts.
            Assert.All(instances.Where(i => i.Code == "M2"), i => Assert.Equal(("ML1", ShiftType._3, 2), (i.Flow, i.ShiftType, i.ShiftPerDay)));
            MachineInstance released = instances.First(i => i.Code == "M2" && i.DateType == TimeUnit.Day);
            // Released instance, which must survive the next run.
            released.IsRelease = true;
            genericMgr.Update(released);

            m1.Qty = 5;
            genericMgr.Update(m1);
            // M2 now ended yesterday, and M1's quantity changes to 5.
            m2.EndDate = today.AddDays(-1);
            genericMgr.Update(m2);
            mrpMgr.GenMachineInstance(snapTime, flowDetails);

            instances = genericMgr.FindAll<MachineInstance>();
            // M1's instances are updated in place, and of M2 only the released one is left.
            Assert.Equal(91, instances.Count);
            Assert.All(instances.Where(i => i.Code == "M1"), i => Assert.Equal(5.0, i.Qty));
            Assert.True(instances.Single(i => i.Code == "M2").IsRelease);
        }

        [Fact]
        public void SnapLocationDetail_SumsAvailableStockPerItemAndLocation()
        {
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "L1", Qty = 5 });
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "L1", Qty = 3 });
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "L2", Qty = 4 });
            // Under inspection, so left out of L2's balance.
            genericMgr.Create(new LocationLotDetail { Item = "A", Location = "L2", Qty = 9, QualityType = QualityType.Inspect });
            var taken = new LocationLotDetail { Item = "B", Location = "L1", Qty = 6 };
            genericMgr.Create(taken);
            // B's lot already has a location detail at this snapshot, so it is not summed again.
            genericMgr.Create(new LocationDetail { Id = taken.Id, SnapTime = snapTime });

            IList<InventoryBalance> balances = mrpMgr.SnapLocationDetail(snapTime);

            // L1: 5 + 3 = 8; L2: 4, without the 9 under inspection; no balance for B.
            Assert.Equal(new[] { ("A", "L1", 8.0), ("A", "L2", 4.0) }, balances.Select(b => (b.Item, b.Location, b.Qty)).OrderBy(b => b.Location));
            Assert.All(balances, b => Assert.Equal(snapTime, b.SnapTime));
        }

        [Fact]
        public void GenMrpSnapShot_SpecialTimesCutTheUpTime()
        {
            genericMgr.Create(new FlowMaster { Code = "EX1", ResourceGroup = ResourceGroup.EX, IsActive = true, PartyFrom = "P1" });
            genericMgr.Create(new FlowDetail { Flow = "EX1", Item = "A", StartDate = today.AddDays(-10) });
            DateTime tomorrow = today.AddDays(1);
            // Company level: 8 hours stop and 2 hours halt tomorrow; the line's own 1-hour stop
            // replaces the company stop that it overlaps.
            var stop = new SpecialTime { HolidayType = HolidayType.Work, StartTime = tomorrow.AddHours(8), EndTime = tomorrow.AddHours(16) };
            genericMgr.Create(stop);
            // A two-hour company holiday-type period that evening, 20:00 to 22:00.
            genericMgr.Create(new SpecialTime { HolidayType = HolidayType.Holiday, StartTime = tomorrow.AddHours(20), EndTime = tomorrow.AddHours(22) });
            // Line-level stop 09:00 to 10:00 for region P1 and flow EX1.
            genericMgr.Create(new SpecialTime { HolidayType = HolidayType.Work, StartTime = tomorrow.AddHours(9), EndTime = tomorrow.AddHours(10), Region = "P1", Flow = "EX1" });
            // Company level, two whole days next month.
            DateTime nextMonth = new DateTime(today.Year, today.Month, 1).AddMonths(1);
            genericMgr.Create(new SpecialTime { HolidayType = HolidayType.Work, StartTime = nextMonth.AddDays(3), EndTime = nextMonth.AddDays(5) });

            mrpMgr.GenMrpSnapShot(snapTime, new User { Id = 7, FullName = "Planner" }, true, SnapType.Automatic);

            Func<TimeUnit, DateTime, WorkCalendar> calendar = (unit, date) => genericMgr.FindAll<WorkCalendar>("from WorkCalendar where DateType = ? and DateIndex = ?",
                new object[] { unit, unit == TimeUnit.Day ? date.ToString("yyyy-MM-dd") : date.ToString("yyyy-MM") }).Single();
            WorkCalendar day = calendar(TimeUnit.Day, tomorrow);
            // 24 hours less the 1-hour line stop and the 2-hour halt leave 21.
            Assert.Equal((1.0, 2.0, 21.0), (day.Holiday, day.HaltTime, day.UpTime));
            // The day after has no special time and keeps all 24 hours.
            Assert.Equal(24.0, calendar(TimeUnit.Day, tomorrow.AddDays(1)).UpTime);
            WorkCalendar month = calendar(TimeUnit.Month, nextMonth);
            // Monthly rows count whole days: two days out of the month.
            Assert.Equal((2.0, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month) - 2.0), (month.Holiday, month.UpTime));
            // The special times themselves keep their times.
            Assert.Equal((tomorrow.AddHours(8), tomorrow.AddHours(16)), (stop.StartTime, stop.EndTime));
        }
    }
}
