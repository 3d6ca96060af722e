/*
 * Tests of the order manager, resolved from the test container and run against rows seeded through
 * genericMgr. The constructor gives the current user permission P1, fixes two decimals for
 * quantities and registers the description that refusal messages quote for a released order.
 * Order, Line and Binding each persist a header, a line or a binding with fixed defaults, and Rows
 * reads stored state back by HQL. Each test seeds its data, calls one manager method and then
 * checks the stored rows, the changed fields or the exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.CUST;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Entity.VIEW;
using Xunit;
using FlowStrategy = com.Daldezo.CodeMaster.FlowStrategy;

namespace com.Daldezo.Service.Tests
{
    public class OrderMgrTests : TestBase
    {
        private readonly IOrderMgr orderMgr;

        /// <summary>
        /// Runs before every test, so each test starts with the same permissions, preference and
        /// code description on top of the base setup.
        /// </summary>
        public OrderMgrTests()
        {
            orderMgr = container.Resolve<IOrderMgr>();
            // P1 is the PartyFrom that Order gives every header, so by default the user may
            // operate the seeded orders; the permission test swaps in another user to see the
            // refusals.
            SecurityContextHolder.Get().Permissions = new List<string> { "P1" };
            // Two decimals is what GetRoundOrderQty falls back on when nothing else rounds,
            // turning 3.14159 into 3.14.
            genericMgr.Create(new EntityPreference { Id = (int)EntityPreference.CodeEnum.DecimalLength, Value = "2" });
            // Refusal messages in these tests read "Released" for a Submit order, and this
            // description is the text they show.
            genericMgr.Create(new CodeDetail { Code = CodeMaster.CodeMaster.OrderStatus, Value = "1", Description = "Released" });
        }

        /// <summary>
        /// Headers always go from party P1 to P2 with StartTime now and WindowTime defaulting to
        /// now; set runs before Create, so any field it changes is the one stored.
        /// </summary>
        private OrderMaster Order(string orderNo, OrderStatus status, OrderType type = OrderType.Transfer, string flow = "F1", DateTime? windowTime = null, Action<OrderMaster> set = null)
        {
            var orderMaster = new OrderMaster { OrderNo = orderNo, Status = status, Type = type, Flow = flow, PartyFrom = "P1", PartyTo = "P2", StartTime = DateTime.Now, WindowTime = windowTime ?? DateTime.Now };
            set?.Invoke(orderMaster);
            genericMgr.Create(orderMaster);
            return orderMaster;
        }

        /// <summary>
        /// Uom and BaseUom are the same unit, so a line only needs converting when a test passes
        /// another unit such as BOX.
        /// </summary>
        private OrderDetail Line(string orderNo, string item, decimal qty, string uom = "EA")
        {
            var orderDetail = new OrderDetail { OrderNo = orderNo, Item = item, Uom = uom, BaseUom = uom, OrderedQty = qty };
            genericMgr.Create(orderDetail);
            return orderDetail;
        }

        /// <summary>
        /// A null bindOrderNo is a binding with no bound order yet; ReCreateBindOrder then fills in
        /// the number of the order it creates.
        /// </summary>
        private OrderBinding Binding(string orderNo, string bindOrderNo, string bindFlow = "F2")
        {
            var orderBinding = new OrderBinding { OrderNo = orderNo, BindFlow = bindFlow, BindOrderNo = bindOrderNo };
            genericMgr.Create(orderBinding);
            return orderBinding;
        }

        /// <summary>
        /// The values bind in order to the positional ? placeholders of the HQL.
        /// </summary>
        private IList<T> Rows<T>(string hql, params object[] values)
        {
            return genericMgr.FindAll<T>(hql, values);
        }

        [Fact]
        public void CreateOrder_NumbersTheOrderDropsLinesWithoutQtyAndReleasesIt()
        {
            // Line B leaves OrderedQty at its default of zero, and IsAutoRelease asks for the
            // order to be released as it is created.
            var orderMaster = new OrderMaster { Type = OrderType.Transfer, Flow = "F1", IsAutoRelease = true, OrderDetails = new List<OrderDetail> { new OrderDetail { Item = "A", OrderedQty = 3 }, new OrderDetail { Item = "B" } } };

            orderMgr.CreateOrder(orderMaster);
            // An order with no lines is still numbered and takes the next number, O200000002, so
            // the number sequence advances per created order.
            orderMgr.CreateOrder(new OrderMaster { Type = OrderType.Transfer, OrderDetails = new List<OrderDetail>() });

            Assert.Equal("O200000001", orderMaster.OrderNo);
            Assert.Equal(new[] { "O200000001", "O200000002" }, Rows<string>("select OrderNo from OrderMaster order by OrderNo"));
            Assert.Equal(OrderStatus.Submit, orderMaster.Status);
            // Tester is the name of the default user from the base setup; the CleanOrder test
            // shows that user has Id 1.
            Assert.Equal("Tester", orderMaster.ReleaseUserName);
            // Only line A is stored; B was dropped for having no quantity.
            Assert.Equal(new[] { "A" }, Rows<OrderDetail>("from OrderDetail where OrderNo = ?", "O200000001").Select(d => d.Item));
        }

        [Fact]
        public void DeleteOrderDetails_DeletesTheLinesWithTheirBomAndOperations()
        {
            Order("O1", OrderStatus.Create);
            // line1 has a BOM detail and an operation, line2 only an operation and line3 neither,
            // so deleting line1 and line3 must remove line1's children while line2's operation
            // stays.
            OrderDetail line1 = Line("O1", "A", 1), line2 = Line("O1", "B", 2), line3 = Line("O1", "C", 3);
            genericMgr.Create(new OrderBomDetail { OrderNo = "O1", OrderDetailId = line1.Id, Item = "X" });
            genericMgr.Create(new OrderOperation { OrderNo = "O1", OrderDetailId = line1.Id, Operation = 10 });
            genericMgr.Create(new OrderOperation { OrderNo = "O1", OrderDetailId = line2.Id, Operation = 10 });

            orderMgr.DeleteOrderDetails(new List<int> { line1.Id, line3.Id });

            Assert.Equal(new[] { "B" }, Rows<OrderDetail>("from OrderDetail").Select(d => d.Item));
            Assert.Empty(Rows<OrderBomDetail>("from OrderBomDetail"));
            // The operation left belongs to line2, so operations are removed by line, not by
            // order.
            Assert.Equal(new[] { line2.Id }, Rows<OrderOperation>("from OrderOperation").Select(o => o.OrderDetailId));
        }

        [Fact]
        public void DeleteOrderDetails_KeepsTheLinesOfAnOrderPastCreate()
        {
            // Submit is past Create, which locks the order's lines.
            Order("O1", OrderStatus.Submit);
            OrderDetail line = Line("O1", "A", 1);

            var exception = Assert.Throws<BusinessException>(() => orderMgr.DeleteOrderDetails(new List<int> { line.Id }));

            // The status text in the message comes from the code description registered in the
            // constructor.
            Assert.Equal("Order O1 is in status Released; its lines cannot be deleted.", exception.Message);
            // The refusal leaves the line in place.
            Assert.Single(Rows<OrderDetail>("from OrderDetail"));
        }

        [Fact]
        public void AUserWithoutPermissionOnTheOrdersPartiesGetsNothingDone()
        {
            Order("O1", OrderStatus.Create);
            OrderDetail line = Line("O1", "A", 1);
            OrderBinding orderBinding = Binding("O1", null);
            // P9 matches neither party of O1 (P1 and P2), so both calls below must be refused.
            SecurityContextHolder.Set(new User { Id = 2, FullName = "Other", Permissions = new List<string> { "P9" } });

            Assert.Equal("No permission to operate order O1.", Assert.Throws<BusinessException>(() => orderMgr.DeleteOrderDetails(new List<int> { line.Id })).Message);
            // Bindings are guarded by the same party check as lines.
            Assert.Throws<BusinessException>(() => orderMgr.DeleteOrderBindings(new List<int> { orderBinding.Id }));

            // Adding P2, the order's PartyTo, is enough to be allowed; together with the default
            // P1 user this shows permission on either party suffices.
            SecurityContextHolder.Get().Permissions.Add("P2");
            orderMgr.DeleteOrderBindings(new List<int> { orderBinding.Id });
            // The line deletion refused earlier left its line in place.
            Assert.Single(Rows<OrderDetail>("from OrderDetail"));
            Assert.Empty(Rows<OrderBinding>("from OrderBinding"));
        }

        [Fact]
        public void BatchUpdateOrderBindings_AddsTheNewBindingsAndDeletesTheOldOnes()
        {
            Order("O1", OrderStatus.Create);
            OrderBinding old1 = Binding("O1", null, "F7"), old2 = Binding("O1", null, "F8");

            // The added binding has no OrderNo of its own, yet it is found under O1 afterwards, so
            // the method assigns the order number given; only old1, in the second list, is deleted
            // and old2 stays.
            orderMgr.BatchUpdateOrderBindings("O1", new List<OrderBinding> { new OrderBinding { BindFlow = "F9" } }, new List<OrderBinding> { old1 });

            Assert.Equal(new[] { "F8", "F9" }, Rows<OrderBinding>("from OrderBinding where OrderNo = ? order by BindFlow", "O1").Select(b => b.BindFlow));
        }

        [Fact]
        public void AddOrderBindings_AddsTheBindingsToTheOrder()
        {
            Order("O1", OrderStatus.Create);

            // Both bindings are stored under O1, again taking the order number from the first
            // argument.
            orderMgr.AddOrderBindings("O1", new List<OrderBinding> { new OrderBinding { BindFlow = "F2" }, new OrderBinding { BindFlow = "F3" } });

            Assert.Equal(new[] { "F2", "F3" }, Rows<OrderBinding>("from OrderBinding where OrderNo = ? order by BindFlow", "O1").Select(b => b.BindFlow));
        }

        [Fact]
        public void DeleteOrderBindings_DeletesTheBindingsListed()
        {
            Order("O1", OrderStatus.Create);
            OrderBinding b1 = Binding("O1", null, "F1"), b2 = Binding("O1", null, "F2"), b3 = Binding("O1", null, "F3");

            // Only the listed ids are removed; b2 stays.
            orderMgr.DeleteOrderBindings(new List<int> { b1.Id, b3.Id });

            Assert.Equal(new[] { "F2" }, Rows<OrderBinding>("from OrderBinding").Select(b => b.BindFlow));
        }

        [Fact]
        public void OrderBindings_OfAnOrderPastCreateAreNeitherAddedNorDeleted()
        {
            Order("O1", OrderStatus.Submit);
            OrderBinding orderBinding = Binding("O1", null);

            // Each of the three binding operations checks the order status first and has its own
            // message.
            Assert.Equal("Order O1 is in status Released; no binding can be added to it.",
                Assert.Throws<BusinessException>(() => orderMgr.AddOrderBindings("O1", new List<OrderBinding> { new OrderBinding { BindFlow = "F3" } })).Message);
            Assert.Equal("Order O1 is in status Released; its bindings cannot be changed.",
                Assert.Throws<BusinessException>(() => orderMgr.BatchUpdateOrderBindings("O1", null, new List<OrderBinding> { orderBinding })).Message);
            Assert.Equal("Order O1 is in status Released; its bindings cannot be deleted.",
                Assert.Throws<BusinessException>(() => orderMgr.DeleteOrderBindings(new List<int> { orderBinding.Id })).Message);
            // None of the refused calls removed the binding.
            Assert.Single(Rows<OrderBinding>("from OrderBinding"));
        }

        [Fact]
        public void GetRoundOrderQty_RaisesToTheMinimumLotAndRoundsUpOrDownToTheUnitCountAndTheDecimals()
        {
            // Worked: 3 is raised to the minimum lot 10, then rounded up to a multiple of the unit
            // count 4, giving 12; 13 is above the lot and rounds up to 16.
            var up = new OrderDetail { MinLotSize = 10, UnitCount = 4, RoundUpOption = RoundUpOption.ToUp };
            Assert.Equal(12m, orderMgr.GetRoundOrderQty(up, 3));
            Assert.Equal(16m, orderMgr.GetRoundOrderQty(up, 13));
            // With no minimum lot, 11 rounded down to a multiple of 4 gives 8.
            Assert.Equal(8m, orderMgr.GetRoundOrderQty(new OrderDetail { UnitCount = 4, RoundUpOption = RoundUpOption.ToDown }, 11));
            // 3 is raised to the minimum lot 10, which is already a multiple of 5, so rounding
            // down keeps 10.
            Assert.Equal(10m, orderMgr.GetRoundOrderQty(new FlowDetail { MinLotSize = 10, UnitCount = 5, RoundUpOption = RoundUpOption.ToDown }, 3));
            // With no lot, unit count or rounding option, only the two decimals from the
            // preference apply.
            Assert.Equal(3.14m, orderMgr.GetRoundOrderQty(new FlowDetail(), 3.14159m));
        }

        /// <summary>
        /// Bind flow F2 (P3/W1 to P1/L1) with lines for A, C (EA) and B (in BOX of 12 EA), a lead
        /// time of 2 days, and a day of rest just before the window time.
        /// </summary>
        private void SeedBindFlow(DateTime windowTime)
        {
            // F2 goes from party P3 to P1, and its LocationTo L1 is what the bound order's lines
            // receive.
            genericMgr.Create(new FlowMaster { Code = "F2", Type = OrderType.Transfer, FlowStrategy = FlowStrategy.KIT, PartyFrom = "P3", PartyTo = "P1", LocationFrom = "W1", LocationTo = "L1" });
            genericMgr.Create(new FlowDetail { Flow = "F2", Sequence = 10, Item = "A", Uom = "EA", BaseUom = "EA", IsActive = true });
            genericMgr.Create(new FlowDetail { Flow = "F2", Sequence = 20, Item = "B", Uom = "BOX", BaseUom = "EA", IsActive = true });
            genericMgr.Create(new FlowDetail { Flow = "F2", Sequence = 30, Item = "C", Uom = "EA", BaseUom = "EA", IsActive = true });
            // This A line ended yesterday, is not marked active and points at L9; the bound lines
            // all going to L1 show it is not used.
            genericMgr.Create(new FlowDetail { Flow = "F2", Sequence = 40, Item = "A", Uom = "EA", BaseUom = "EA", EndDate = DateTime.Now.AddDays(-1), LocationTo = "L9" });
            // Lead time 2 sets the normal start; emergency lead time 1 sets the start used when
            // the normal one has already passed.
            genericMgr.Create(new com.Daldezo.Entity.SCM.FlowStrategy { Flow = "F2", Strategy = FlowStrategy.KIT, LeadTime = 2, EmergencyLeadTime = 1 });
            // One BOX is 12 EA, which becomes the unit quantity of the bound line for B.
            genericMgr.Create(new UomConversion { BaseUom = "EA", AlterUom = "BOX", BaseQty = 12, AlterQty = 1 });
            // The rest day lies in region P3, the flow's PartyFrom, and adds one day when the lead
            // time is counted back from the window.
            genericMgr.Create(new WorkingCalendarView { Region = "P3", DateFrom = windowTime.AddDays(-1), DateTo = windowTime, Type = WorkingCalendarType.Rest });
        }

        [Fact]
        public void ReCreateBindOrder_ReplacesTheBoundOrderByOneMadeFromTheBindFlow()
        {
            // Ten days out, the normal start is still in the future, so the bound order keeps
            // normal priority.
            DateTime windowTime = DateTime.Today.AddDays(10);
            SeedBindFlow(windowTime);
            // O1 is the demand order; its trace code should be copied onto the bound order.
            Order("O1", OrderStatus.Submit, OrderType.Distribution, "F1", windowTime, set: o => o.TraceCode = "T1");
            Line("O1", "A", 5);
            Line("O1", "B", 2, "BOX");
            // C with quantity zero gets no bound line, as only A and B appear below.
            Line("O1", "C", 0);
            // OLD, still in Create, is the current bound order and is expected to be deleted
            // rather than cancelled.
            Order("OLD", OrderStatus.Create);
            Line("OLD", "A", 1);
            OrderBinding orderBinding = Binding("O1", "OLD");

            // The binding object passed in is updated with the new order number.
            orderMgr.ReCreateBindOrder(orderBinding);

            Assert.Null(genericMgr.FindById<OrderMaster>("OLD"));
            Assert.Equal("O200000001", orderBinding.BindOrderNo);
            OrderMaster bound = genericMgr.FindById<OrderMaster>("O200000001");
            Assert.Equal(("F2", "O1", "T1", FlowStrategy.KIT, OrderPriority.Normal), (bound.Flow, bound.ReferenceOrderNo, bound.TraceCode, bound.OrderStrategy, bound.Priority));
            Assert.Equal(windowTime, bound.WindowTime);
            // Worked: lead time 2 days plus the rest day just before the window gives a start 3
            // days before the window.
            Assert.Equal(windowTime.AddDays(-3), bound.StartTime);
            var lines = Rows<OrderDetail>("from OrderDetail where OrderNo = ? order by Sequence", "O200000001");
            // B keeps its quantity 2 in BOX with unit quantity 12 from the conversion, A has unit
            // quantity 1, and both take L1 from the flow header.
            Assert.Equal(new[] { ("A", 5m, 1m, "L1"), ("B", 2m, 12m, "L1") }, lines.Select(d => (d.Item, d.OrderedQty, d.UnitQty, d.LocationTo)));
            // Each line is traced to the demand it came from.
            var demandLines = Rows<OrderDetail>("from OrderDetail where OrderNo = ? order by Item", "O1");
            // demandLines are ordered by item, so indexes 0 and 1 are O1's A and B lines; each
            // tracer carries the demand line id as RefId and the demand window as ReqTime.
            Assert.Equal(new[] { (lines[0].Id, "O1", "A", 5m, demandLines[0].Id, windowTime), (lines[1].Id, "O1", "B", 2m, demandLines[1].Id, windowTime) },
                Rows<OrderTracer>("from OrderTracer order by Item").Select(t => (t.OrderDetailId, t.Code, t.Item, t.Qty, t.RefId, t.ReqTime)));
        }

        [Fact]
        public void ReCreateBindOrder_StartsAnOrderWhoseNormalStartIsPastAtTheEmergencyLeadTime()
        {
            // Worked: the window is 60 hours after the start of the current hour, e.g. at 14:xx it
            // is today plus 74 hours; three days back lands 12 hours before the current hour,
            // already past, while two days back lands 12 hours after it.
            DateTime windowTime = DateTime.Today.AddHours(DateTime.Now.Hour + 60);
            SeedBindFlow(windowTime);
            Order("O1", OrderStatus.Submit, OrderType.Distribution, "F1", windowTime);
            Line("O1", "A", 5);
            OrderBinding orderBinding = Binding("O1", null);

            orderMgr.ReCreateBindOrder(orderBinding);

            OrderMaster bound = genericMgr.FindById<OrderMaster>(orderBinding.BindOrderNo);
            // The order is therefore marked Emergency and started at emergency lead time 1 plus
            // the rest day, two days before the window.
            Assert.Equal((OrderPriority.Emergency, windowTime.AddDays(-2)), (bound.Priority, bound.StartTime));
        }

        [Fact]
        public void ReCreateBindOrder_CancelsASubmittedBoundOrderAndRefusesAProductionOrAStartedOne()
        {
            SeedBindFlow(DateTime.Today.AddDays(10));
            Order("O1", OrderStatus.Submit, OrderType.Distribution);
            Line("O1", "A", 5);
            // OLD is already Submit, so it is expected to be cancelled instead of deleted.
            Order("OLD", OrderStatus.Submit);
            OrderBinding orderBinding = Binding("O1", "OLD");
            // PRD and RUN exist only as bound orders for the two refusals below.
            Order("PRD", OrderStatus.Create, OrderType.Production);
            Order("RUN", OrderStatus.InProcess);

            orderMgr.ReCreateBindOrder(orderBinding);

            OrderMaster old = genericMgr.FindById<OrderMaster>("OLD");
            // The cancel user is the default Tester user.
            Assert.Equal((OrderStatus.Cancel, "Tester"), (old.Status, old.CancelUserName));
            Assert.Equal("O200000001", orderBinding.BindOrderNo);
            Assert.Equal("被绑定订单PRD为生产单，不能重新创建绑定。", Assert.Throws<BusinessException>(() => orderMgr.ReCreateBindOrder(Binding("O1", "PRD"))).Message);
            // An InProcess bound order is refused too; only the exception type is checked here.
            Assert.Throws<BusinessException>(() => orderMgr.ReCreateBindOrder(Binding("O1", "RUN")));
            // The refused calls created no further order referencing O1.
            Assert.Single(Rows<OrderMaster>("from OrderMaster where ReferenceOrderNo = ?", "O1"));
        }

        [Fact]
        public void CleanOrder_DeletesNewAndCompletesReleasedOrdersOfTheFlowsPastTheirWindowTime()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            // C1 is new, on F1, past its window and has a line; it is expected to be deleted
            // together with the line.
            Order("C1", OrderStatus.Create, windowTime: yesterday);
            Line("C1", "A", 1);
            // C2 is released and past its window; it is expected to be completed.
            Order("C2", OrderStatus.Submit, windowTime: yesterday);
            // C3 is a new return order and survives, so return orders are left alone.
            Order("C3", OrderStatus.Create, windowTime: yesterday, set: o => o.SubType = OrderSubType.Return);
            // C4's window is tomorrow, so it is not yet due.
            Order("C4", OrderStatus.Create, windowTime: DateTime.Today.AddDays(1));
            // C5 is on F2, which is not in the list passed to CleanOrder.
            Order("C5", OrderStatus.Create, flow: "F2", windowTime: yesterday);
            // C6 is already complete and stays as it is.
            Order("C6", OrderStatus.Complete, windowTime: yesterday);

            orderMgr.CleanOrder(new List<string> { "F1" });

            Assert.Equal(new[] { "C2", "C3", "C4", "C5", "C6" }, Rows<string>("select OrderNo from OrderMaster order by OrderNo"));
            Assert.Empty(Rows<OrderDetail>("from OrderDetail"));
            OrderMaster c2 = genericMgr.FindById<OrderMaster>("C2");
            // Completion records the default user, Id 1 and name Tester.
            Assert.Equal((OrderStatus.Complete, 1, "Tester"), (c2.Status, c2.CompleteUserId, c2.CompleteUserName));
            Assert.Equal(OrderStatus.Create, genericMgr.FindById<OrderMaster>("C4").Status);
        }

        private OrderMaster ProductOrder(OrderStatus status)
        {
            // Maps product line VAN, the flow PO1 runs on, to cab and chassis flows and locations.
            genericMgr.Create(new ProductLineMap { ProductLine = "VAN", CabFlow = "CAB", ChassisFlow = "CHS", VanLocation = "LV", CabLocation = "LC", ChassisLocation = "LS" });
            return Order("PO1", status, OrderType.Production, "VAN");
        }

        [Fact]
        public void PauseProductOrder_PausesAReleasedOrderByNumber()
        {
            ProductOrder(OrderStatus.Submit);

            // With no operation given, a released order is paused at once and gets a pause time.
            orderMgr.PauseProductOrder("PO1", null);

            OrderMaster orderMaster = genericMgr.FindById<OrderMaster>("PO1");
            Assert.True(orderMaster.IsPause);
            Assert.NotNull(orderMaster.PauseTime);
        }

        [Fact]
        public void PauseProductOrder_PlansThePauseOfAStartedOrderAtAnOperation()
        {
            OrderMaster orderMaster = ProductOrder(OrderStatus.InProcess);
            // Operation 20 exists and is not backflushed, so it can be chosen for the pause.
            genericMgr.Create(new OrderOperation { OrderNo = "PO1", Operation = 20 });

            // A started order is not paused at once; the pause is only planned at the operation
            // given.
            orderMgr.PauseProductOrder(orderMaster, 20);

            orderMaster = genericMgr.FindById<OrderMaster>("PO1");
            Assert.Equal((true, false, 20), (orderMaster.IsPlanPause, orderMaster.IsPause, orderMaster.PauseSequence));
        }

        [Fact]
        public void PauseProductOrder_PausesTheBoundKitAndSequenceOrdersAndCancelsTheSequencesLeftEmpty()
        {
            ProductOrder(OrderStatus.Submit);
            // K1, S1 and K2 are bound to PO1, S2 is bound to S1, and X1 is bound to nothing.
            Order("K1", OrderStatus.Submit, set: o => o.OrderStrategy = FlowStrategy.KIT);
            Order("S1", OrderStatus.Submit, set: o => o.OrderStrategy = FlowStrategy.SEQ);
            Order("S2", OrderStatus.InProcess, set: o => o.OrderStrategy = FlowStrategy.SEQ);
            Order("K2", OrderStatus.InProcess, set: o => o.OrderStrategy = FlowStrategy.KIT);
            Order("X1", OrderStatus.Submit, set: o => o.OrderStrategy = FlowStrategy.SEQ);
            Binding("PO1", "K1");
            Binding("PO1", "S1");
            // S2 is reachable only through S1, so pausing follows bindings more than one step
            // deep.
            Binding("S1", "S2");
            Binding("PO1", "K2");
            // SQ1 holds only S1 and S2; SQ2 holds S2 and the unbound X1.
            genericMgr.Create(new SequenceMaster { SequenceNo = "SQ1", Status = SequenceStatus.Submit });
            genericMgr.Create(new SequenceMaster { SequenceNo = "SQ2", Status = SequenceStatus.Create });
            genericMgr.Create(new SequenceDetail { SequenceNo = "SQ1", OrderNo = "S1" });
            genericMgr.Create(new SequenceDetail { SequenceNo = "SQ1", OrderNo = "S2" });
            genericMgr.Create(new SequenceDetail { SequenceNo = "SQ2", OrderNo = "S2" });
            genericMgr.Create(new SequenceDetail { SequenceNo = "SQ2", OrderNo = "X1" });

            orderMgr.PauseProductOrder("PO1", null);

            // K1, S1 and S2 are paused along with PO1, while K2, a started KIT order, and the
            // unbound X1 are not.
            Assert.Equal(new[] { "K1", "PO1", "S1", "S2" }, Rows<string>("select OrderNo from OrderMaster where IsPause = ? order by OrderNo", true));
            // The sequence details of the paused orders are closed, leaving only X1's open.
            Assert.Equal(new[] { "X1" }, Rows<SequenceDetail>("from SequenceDetail where IsClose = ?", false).Select(d => d.OrderNo));
            SequenceMaster sq1 = genericMgr.FindById<SequenceMaster>("SQ1");
            // SQ1, left with no open details, is cancelled by the default user.
            Assert.Equal((SequenceStatus.Cancel, "Tester"), (sq1.Status, sq1.CancelUserName));
            // SQ2, which still holds X1's open detail, stays in Create.
            Assert.Equal(SequenceStatus.Create, genericMgr.FindById<SequenceMaster>("SQ2").Status);
        }

        [Fact]
        public void PauseProductOrder_RefusesAnOrderNotReleasedOrStartedAlreadyPausedOrWithoutAFreeOperation()
        {
            OrderMaster orderMaster = ProductOrder(OrderStatus.Create);
            // An order still in Create cannot be paused; the message quotes the order number and
            // its numeric status.
            Assert.Equal("生产单PO1的状态为0，不能暂停。", Assert.Throws<BusinessException>(() => orderMgr.PauseProductOrder("PO1", null)).Message);

            // The reloaded order is changed only in memory below, and the overload taking an order
            // object checks those in-memory fields.
            orderMaster = genericMgr.FindById<OrderMaster>("PO1");
            orderMaster.Status = OrderStatus.Submit;
            // A planned pause counts as already paused.
            orderMaster.IsPlanPause = true;
            Assert.Equal("生产单PO1已经暂停。", Assert.Throws<BusinessException>(() => orderMgr.PauseProductOrder(orderMaster, null)).Message);

            orderMaster.IsPlanPause = false;
            orderMaster.Status = OrderStatus.InProcess;
            // A started order needs an operation, and that operation must exist on the order.
            Assert.Equal("没有指定暂停的工序。", Assert.Throws<BusinessException>(() => orderMgr.PauseProductOrder(orderMaster, null)).Message);
            Assert.Equal("生产单PO1没有工序10。", Assert.Throws<BusinessException>(() => orderMgr.PauseProductOrder(orderMaster, 10)).Message);

            // Operation 10 now exists, but its material has been backflushed, so it still cannot
            // be chosen.
            genericMgr.Create(new OrderOperation { OrderNo = "PO1", Operation = 10, IsBackflush = true });
            Assert.Equal("生产单PO1的工序10已经回冲物料，不能选择该工序暂停。", Assert.Throws<BusinessException>(() => orderMgr.PauseProductOrder(orderMaster, 10)).Message);
        }
    }
}
