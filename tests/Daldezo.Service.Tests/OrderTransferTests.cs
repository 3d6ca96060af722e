/*
 * Tests of the order manager's transfer, requisition, spreadsheet import, handling-unit and
 * routing paths against a small seeded world of two regions, three locations, two items and the
 * transfer flow TF1. Flow persists a flow header with an optional one-item detail, Sheet builds an
 * in-memory .xls workbook with header rows before the data, and Lines and Stock flatten stored
 * order lines and location stock into short strings for the assertions. Each test seeds what its
 * case needs, calls one manager method and checks the created orders, the moved stock or the
 * refusal message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;
using FlowStrategy = com.Daldezo.CodeMaster.FlowStrategy;

namespace com.Daldezo.Service.Tests
{
    public class OrderTransferTests : TestBase
    {
        private readonly IOrderMgr orderMgr;
        private readonly DateTime now = DateTime.Now;

        /// <summary>
        /// Regions R1 (locations L1, L9) and R2 (L2), items A and C in EA, the transfer flow TF1 from
        /// L1 to L2 carrying A, and 20 A in L1.
        /// </summary>
        public OrderTransferTests()
        {
            orderMgr = container.Resolve<IOrderMgr>();
            // The finance calendar covers now with thirty days on either side.
            genericMgr.Create(new FinanceCalendar { StartDate = now.AddDays(-30), EndDate = now.AddDays(30) });
            genericMgr.Create(new Region { Code = "R1", Name = "Region 1" });
            genericMgr.Create(new Region { Code = "R2", Name = "Region 2" });
            genericMgr.Create(new Location { Code = "L1", Name = "Loc 1", Region = "R1" });
            genericMgr.Create(new Location { Code = "L9", Name = "Loc 9", Region = "R1" });
            genericMgr.Create(new Location { Code = "L2", Name = "Loc 2", Region = "R2" });
            // A's description and unit count 10 reappear on order lines filled from the item.
            genericMgr.Create(new Item { Code = "A", Uom = "EA", Description = "Item A", UnitCount = 10 });
            genericMgr.Create(new Item { Code = "C", Uom = "EA" });
            // TF1 moves A from L1 in R1 to L2 in R2.
            Flow("TF1", OrderType.Transfer, "L1", "L2", "A");
            // These 20 free A in L1 are the stock that quick transfers draw from.
            genericMgr.Create(new LocationLotDetail { Location = "L1", Item = "A", Qty = 20, IsATP = true });
        }

        private FlowMaster Flow(string code, OrderType type, string from, string to, string item = null, Action<FlowMaster> set = null)
        {
            // Every flow runs from party R1 to R2 whatever its locations; set runs before Create,
            // so its changes are stored.
            var flow = new FlowMaster { Code = code, Type = type, LocationFrom = from, LocationTo = to, PartyFrom = "R1", PartyTo = "R2", IsActive = true };
            set?.Invoke(flow);
            genericMgr.Create(flow);
            if (item != null)
            {
                // The detail takes effect from yesterday, so it is in effect now.
                genericMgr.Create(new FlowDetail { Flow = code, Item = item, Uom = "EA", BaseUom = "EA", IsActive = true, StartDate = now.AddDays(-1) });
            }
            return flow;
        }

        /// <summary>
        /// An .xls stream: header rows, then the rows given (null leaves the cell out).
        /// </summary>
        private static Stream Sheet(int headerRows, params object[][] rows)
        {
            var workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            // Header rows carry placeholder text in their first cell only.
            for (int i = 0; i < headerRows; i++)
            {
                sheet.CreateRow(i).CreateCell(0).SetCellValue("header");
            }
            for (int r = 0; r < rows.Length; r++)
            {
                // Data rows follow directly after the headers, so with 11 headers the first data
                // row is sheet row 12 counting from one.
                IRow row = sheet.CreateRow(headerRows + r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Strings and dates keep their type, any other non-null value is written as a
                    // number, and null creates no cell.
                    if (rows[r][c] is string text) row.CreateCell(c).SetCellValue(text);
                    else if (rows[r][c] is DateTime date) row.CreateCell(c).SetCellValue(date);
                    else if (rows[r][c] != null) row.CreateCell(c).SetCellValue(Convert.ToDouble(rows[r][c]));
                }
            }
            var stream = new MemoryStream();
            workbook.Write(stream);
            // The bytes are copied into a fresh stream positioned at its start, ready to be read.
            return new MemoryStream(stream.ToArray());
        }

        private IList<T> Rows<T>(string hql, params object[] values)
        {
            return genericMgr.FindAll<T>(hql, values);
        }

        private string Lines(string orderNo)
        {
            // Quantities use the 0.## format, so 7.00 prints as 7; lines come in Id order, the
            // order they were stored.
            return string.Join(",", Rows<OrderDetail>("from OrderDetail where OrderNo = ? order by Id", orderNo).Select(d => d.Item + " " + d.OrderedQty.ToString("0.##")));
        }

        private string Stock(string location)
        {
            // A stock row bound to a handling unit shows its HuId instead of the item.
            return string.Join(",", Rows<LocationLotDetail>("from LocationLotDetail where Location = ? order by Id", location).Select(l => (l.HuId ?? l.Item) + " " + l.Qty.ToString("0.##")));
        }

        [Fact]
        public void CreateRequisitionList_OrdersTheShortfallPerFlowSkipsKanbanItemsAndReportsUnroutedOnes()
        {
            // WO1 is a released production order with trace code VIN1, which the created orders
            // should copy.
            genericMgr.Create(new OrderMaster { OrderNo = "WO1", Type = OrderType.Production, Status = OrderStatus.Submit, TraceCode = "VIN1", StartTime = now, WindowTime = now });
            var bom = new Dictionary<string, OrderBomDetail>();
            foreach (var (item, qty) in new[] { ("A", 10m), ("B", 5m), ("C", 4m), ("D", 2m) })
            {
                // Every BOM line needs its item at L2.
                genericMgr.Create(bom[item] = new OrderBomDetail { OrderNo = "WO1", Item = item, Location = "L2", Uom = "EA", OrderedQty = qty });
            }
            // B reaches L2 by kanban flow KB1, so it is recorded as a kanban BOM line rather than
            // ordered.
            Flow("KB1", OrderType.Transfer, "L1", "L2", "B", f => f.FlowStrategy = FlowStrategy.KB);
            // C is procured into L9, and TF2 carries goods from L9 to L2 without listing any item.
            Flow("PF1", OrderType.Procurement, null, "L9", "C");
            Flow("TF2", OrderType.Transfer, "L9", "L2");
            // T9 already orders 3 A for WO1, which the requisition counts as covered.
            genericMgr.Create(new OrderMaster { OrderNo = "T9", Type = OrderType.Transfer, ReferenceOrderNo = "WO1", StartTime = now, WindowTime = now });
            genericMgr.Create(new OrderDetail { OrderNo = "T9", Item = "A", Uom = "EA", UnitQty = 1, LocationTo = "L2", OrderedQty = 3 });

            // The result holds the new order numbers joined by commas, then the items no flow
            // could supply; D has no flow.
            Assert.Equal(new[] { "O200000001,O200000002", "D" }, orderMgr.CreateRequisitionList("WO1"));

            Assert.Equal(new[] { "TF1 WO1 VIN1", "TF2 WO1 VIN1" }, Rows<OrderMaster>("from OrderMaster where OrderNo like 'O2%' order by OrderNo").Select(o => o.Flow + " " + o.ReferenceOrderNo + " " + o.TraceCode));
            // A: 10 required minus 3 already ordered leaves 7 on TF1.
            Assert.Equal("A 7", Lines("O200000001"));
            Assert.Equal("C 4", Lines("O200000002"));
            // The kanban record links B's BOM line to KB1.
            Assert.Equal(new[] { bom["B"].Id + " KB1" }, Rows<KBOrderBomDetail>("from KBOrderBomDetail").Select(k => k.OrderBomDetId + " " + k.Flow));

            // A second run over the same order creates nothing: the order list is empty, D is
            // still reported and no second kanban record appears.
            Assert.Equal(new[] { "", "D" }, orderMgr.CreateRequisitionList(genericMgr.FindById<OrderMaster>("WO1")));
            // WO1, T9 and the two requisitions.
            Assert.Equal(4, Rows<OrderMaster>("from OrderMaster").Count);
            Assert.Single(Rows<KBOrderBomDetail>("from KBOrderBomDetail"));

            genericMgr.Create(new OrderMaster { OrderNo = "WO2", Type = OrderType.Production, Status = OrderStatus.Create, StartTime = now, WindowTime = now });
            // A production order still in Create is refused.
            Assert.Equal("状态为0的试制生产单WO2不能产生拉料单。", Assert.Throws<BusinessException>(() => orderMgr.CreateRequisitionList("WO2")).Message);
        }

        [Fact]
        public void CreateRequisitionList_CountsEarlierOrdersInAnyUnitAndTakesTheReceiveScanOfTheFlowChosen()
        {
            genericMgr.Create(new OrderMaster { OrderNo = "WO1", Type = OrderType.Production, Status = OrderStatus.Submit, StartTime = now, WindowTime = now });
            genericMgr.Create(new OrderBomDetail { OrderNo = "WO1", Item = "A", Location = "L2", Uom = "EA", OrderedQty = 10 });
            genericMgr.Create(new OrderBomDetail { OrderNo = "WO1", Item = "C", Location = "L2", Uom = "EA", OrderedQty = 4 });
            Flow("PF1", OrderType.Procurement, null, "L9", "C");
            // TF2 requires handling units to be scanned at receipt.
            Flow("TF2", OrderType.Transfer, "L9", "L2", set: f => f.IsReceiveScanHu = true);
            genericMgr.Create(new OrderMaster { OrderNo = "T9", Type = OrderType.Transfer, ReferenceOrderNo = "WO1", StartTime = now, WindowTime = now });
            genericMgr.Create(new OrderDetail { OrderNo = "T9", Item = "A", Uom = "EA", UnitQty = 1, LocationTo = "L2", OrderedQty = 3 });
            // 1 BOX at unit quantity 2 counts as 2 EA, so T9 covers 3 + 2 = 5 of A.
            genericMgr.Create(new OrderDetail { OrderNo = "T9", Item = "A", Uom = "BOX", UnitQty = 2, LocationTo = "L2", OrderedQty = 1 });

            orderMgr.CreateRequisitionList("WO1");

            // 10 required minus the 5 covered leaves 5.
            Assert.Equal("A 5", Lines("O200000001"));
            // The C order made on TF2 carries over the flow's receive-scan setting.
            Assert.True(genericMgr.FindById<OrderMaster>("O200000002").IsReceiveScanHu);
        }

        [Fact]
        public void CreateInspectTransfer_MovesTheInspectionStockAndSetsItsCurrentLocation()
        {
            genericMgr.Create(new InspectMaster { InspectNo = "INS1", Region = "R1" });
            // CurrentTransferQty 4 is the quantity moved, starting from the current location L1.
            var inspectDetail = new InspectDetail { InspectNo = "INS1", Item = "A", Uom = "EA", BaseUom = "EA", UnitQty = 1, LocationFrom = "L1", CurrentLocation = "L1", CurrentTransferQty = 4 };
            genericMgr.Create(inspectDetail);
            // These 4 A are borrowed for INS1 and stored apart from the 20 free A from the
            // constructor.
            genericMgr.Create(new LocationLotDetail { Location = "L1", Item = "A", Qty = 4, IsATP = true, OccupyType = OccupyType.Borrow, OccupyReferenceNo = "INS1" });

            // The target is passed as a location object; its region R2 gives the order's party-to
            // side.
            orderMgr.CreateInspectTransfer(genericMgr.FindById<Location>("L2"), new List<InspectDetail> { inspectDetail });

            OrderMaster order = Rows<OrderMaster>("from OrderMaster").Single();
            // The order is a quick transfer closed at once, and the party names are the region
            // names.
            Assert.Equal(new object[] { OrderType.Transfer, true, OrderStatus.Close, "L1", "L2", "Region 1", "Region 2" }, new object[] { order.Type, order.IsQuick, order.Status, order.LocationFrom, order.LocationTo, order.PartyFromName, order.PartyToName });
            Assert.Equal("A 4", Lines(order.OrderNo));
            // The inspection line now records L2 as its current location.
            Assert.Equal("L2", genericMgr.FindById<InspectDetail>(inspectDetail.Id).CurrentLocation);
            // Only the 20 free A remain in L1; the borrowed row has left it.
            Assert.Equal("A 20", Stock("L1"));
            LocationLotDetail moved = Rows<LocationLotDetail>("from LocationLotDetail where Location = ?", "L2").Single();
            // The moved stock keeps its borrow occupation for INS1.
            Assert.Equal(new object[] { 4m, OccupyType.Borrow, "INS1" }, new object[] { moved.Qty, moved.OccupyType, moved.OccupyReferenceNo });
        }

        [Fact]
        public void CreateEmTransferOrderFromXls_MakesAReleasedOrderPerFlowAndReportsItemsWithoutOne()
        {
            // TF1's emergency lead time is 2; the start time below shows it counted in hours here.
            genericMgr.Create(new com.Daldezo.Entity.SCM.FlowStrategy { Flow = "TF1", EmergencyLeadTime = 2 });
            DateTime window = DateTime.Today.AddDays(1).AddHours(8);

            // After 11 header rows, cell 1 holds the item, 3 the unit, 4 the destination, 5 the
            // quantity and 6 the window; Z has no flow into L2.
            string[] result = orderMgr.CreateEmTransferOrderFromXls(Sheet(11, new object[] { null, "A", null, "EA", "L2", 6, window }, new object[] { null, "Z", null, "EA", "L2", 1, window }));

            // The result lists the created order numbers and then the items without a flow.
            Assert.Equal(new[] { "O200000001", "Z" }, result);
            OrderMaster order = genericMgr.FindById<OrderMaster>("O200000001");
            // The order is released straight away and starts two hours before its window.
            Assert.Equal(new object[] { "TF1", OrderStatus.Submit, window, window.AddHours(-2) }, new object[] { order.Flow, order.Status, order.WindowTime, order.StartTime });
            Assert.Equal("A 6", Lines("O200000001"));
        }

        [Fact]
        public void CreateTransferOrderFromXls_MovesTheRowsInOneQuickOrder()
        {
            // Cells: item 1, unit 3, source 4, destination 5, quantity 6; R1 and R2 are the
            // regions the locations must lie in.
            string orderNo = orderMgr.CreateTransferOrderFromXls(Sheet(11, new object[] { null, "A", null, "EA", "L1", "L2", 5 }), "R1", "R2", now);

            Assert.Equal(OrderStatus.Close, genericMgr.FindById<OrderMaster>(orderNo).Status);
            Assert.Equal("A 5", Lines(orderNo));
            // Five of the 20 A leave L1 and arrive in L2.
            Assert.Equal("A 15", Stock("L1"));
            Assert.Equal("A 5", Stock("L2"));
        }

        [Fact]
        public void ATransferSheetRowWithoutItemOrWithALocationOutsideItsRegionIsRefusedWithItsRowAndColumn()
        {
            // Each call sends one data row, with R1 as source region and no target region.
            string Refusal(params object[] row) => Assert.Throws<BusinessException>(() => orderMgr.CreateTransferOrderFromXls(Sheet(11, row), "R1", null, now)).Message;

            // Row 12 is the first data row after 11 headers; the column reported equals the
            // zero-based cell index of the missing item.
            Assert.Equal("第12行第1列的数据不正确。", Refusal(null, null, null, "EA", "L1", "L9", 5));
            // L2 belongs to R2, not R1, so it is refused as a source.
            Assert.Equal("指定区域不存在此库位L2（第12行第4列）", Refusal(null, "A", null, "EA", "L2", "L9", 5));
            // L7 does not exist at all.
            Assert.Equal("指定区域不存在此库位L7（第12行第5列）", Refusal(null, "A", null, "EA", "L1", "L7", 5));
            // L2 is also refused as a destination when no target region is given.
            Assert.Equal("指定区域不存在此库位L2（第12行第5列）", Refusal(null, "A", null, "EA", "L1", "L2", 5));
            // No refused sheet left an order behind.
            Assert.Empty(Rows<OrderMaster>("from OrderMaster"));
        }

        [Fact]
        public void CreateFreeTransferOrderMaster_FillsTheLinesFromTheItemAndMovesTheStock()
        {
            // For A, 1 BOX is 5 EA.
            genericMgr.Create(new UomConversion { Item = "A", BaseUom = "EA", AlterUom = "BOX", BaseQty = 5, AlterQty = 1 });
            // The line gives only item, unit, locations and quantity; the rest is filled in by the
            // manager.
            var line = new OrderDetail { Item = "A", Uom = "BOX", LocationFrom = "L1", LocationTo = "L2", OrderedQty = 3 };

            string orderNo = orderMgr.CreateFreeTransferOrderMaster("R1", "R2", new List<OrderDetail> { line }, now);

            OrderDetail stored = Rows<OrderDetail>("from OrderDetail where OrderNo = ?", orderNo).Single();
            // The line is stored in base unit EA: 3 BOX become 15 with unit quantity 1,
            // description, unit count 10 and source location name come from the masters, and it is
            // received in full.
            Assert.Equal(new object[] { "EA", 1m, "Item A", 10m, "Loc 1", 15m }, new object[] { stored.Uom, stored.UnitQty, stored.ItemDescription, stored.UnitCount, stored.LocationFromName, stored.ReceivedQty });
            // L2 receives the 15 EA.
            Assert.Equal("A 15", Stock("L2"));
            // An empty line list is refused.
            Assert.Equal("移库明细不能为空", Assert.Throws<BusinessException>(() => orderMgr.CreateFreeTransferOrderMaster("R1", "R2", new List<OrderDetail>(), now)).Message);
        }

        [Fact]
        public void CreateProcurementOrderFromXls_OrdersTheSheetOnTheFlowWithoutChangingIt()
        {
            // The flow allows lines for items it does not list.
            Flow("PF1", OrderType.Procurement, null, "L2", "A", f => f.IsManualCreateDetail = true);

            // One header row; cell 1 holds the item and 3 the quantity, and the off-flow C row
            // also gives unit 4, unit count 5 and location 6.
            string orderNo = orderMgr.CreateProcurementOrderFromXls(Sheet(1, new object[] { 3, "A", null, 4 }, new object[] { 0, "C", null, 2, "EA", 6, "L2" }), "PF1", "EXT1", "REF1", now, now.AddDays(1), OrderPriority.Emergency);

            OrderMaster order = genericMgr.FindById<OrderMaster>(orderNo);
            // External and reference numbers and priority come from the arguments, and the order
            // stays in Create.
            Assert.Equal(new object[] { "PF1", OrderType.Procurement, "EXT1", "REF1", OrderPriority.Emergency, OrderStatus.Create }, new object[] { order.Flow, order.Type, order.ExternalOrderNo, order.ReferenceOrderNo, order.Priority, order.Status });
            Assert.Equal("A 4,C 2", Lines(orderNo));
            // C takes its unit count 6 from the sheet.
            Assert.Equal(6, Rows<OrderDetail>("from OrderDetail where Item = ?", "C").Single().UnitCount);
            // The flow's own detail keeps OrderQty 0, so importing writes no quantities into the
            // flow.
            Assert.Equal(0, Rows<FlowDetail>("from FlowDetail where Flow = ?", "PF1").Single().OrderQty);

            // A sheet location must lie in the flow's party-to region R2, and L1 lies in R1.
            Assert.Equal("库位L1不在区域R2下", Assert.Throws<BusinessException>(() => orderMgr.CreateProcurementOrderFromXls(Sheet(1, new object[] { 0, "C", null, 2, "EA", 6, "L1" }), "PF1", null, null, now, now, OrderPriority.Normal)).Message);
        }

        [Fact]
        public void CreateProcurementOrderFromXls_ASecondImportOrdersOnlyItsOwnRows()
        {
            Flow("PF1", OrderType.Procurement, null, "L2", "A", f => f.IsManualCreateDetail = true);
            // This first import orders A 4 and C 2.
            orderMgr.CreateProcurementOrderFromXls(Sheet(1, new object[] { 0, "A", null, 4 }, new object[] { 0, "C", null, 2, "EA", 6, "L2" }), "PF1", null, null, now, now, OrderPriority.Normal);

            string orderNo = orderMgr.CreateProcurementOrderFromXls(Sheet(1, new object[] { 0, "C", null, 3, "EA", 6, "L2" }), "PF1", null, null, now, now, OrderPriority.Normal);

            // The second order holds only its own C 3; nothing from the first import carries over.
            Assert.Equal("C 3", Lines(orderNo));
        }

        [Fact]
        public void CreateProcurementOrderFromXls_OrdersEachRowOfARepeatedFlowItemWithItsOwnQty()
        {
            Flow("PF1", OrderType.Procurement, null, "L2", "A");

            // Two rows name the same flow item with different quantities.
            string orderNo = orderMgr.CreateProcurementOrderFromXls(Sheet(1, new object[] { 0, "A", null, 4 }, new object[] { 0, "A", null, 6 }), "PF1", null, null, now, now, OrderPriority.Normal);

            // Each row becomes its own line with its own quantity, neither merged nor overwritten.
            Assert.Equal("A 4,A 6", Lines(orderNo));
        }

        [Fact]
        public void CreateHuTransferOrder_MovesTheHandlingUnitsOnTheFlow()
        {
            // H1 holds 5 A of lot LOT1.
            genericMgr.Create(new Hu { HuId = "H1", Item = "A", LotNo = "LOT1", Uom = "EA", BaseUom = "EA", UnitQty = 1, Qty = 5 });
            // The L1 stock row bound to H1, apart from the 20 free A.
            genericMgr.Create(new LocationLotDetail { Location = "L1", Item = "A", HuId = "H1", LotNo = "LOT1", Qty = 5, IsATP = true });

            // The flow supplies source and destination; only the handling unit ids are given.
            string orderNo = orderMgr.CreateHuTransferOrder("TF1", new List<string> { "H1" }, now);

            OrderMaster order = genericMgr.FindById<OrderMaster>(orderNo);
            Assert.Equal(OrderStatus.Close, order.Status);
            // The start time is set at the time of the call.
            Assert.True(order.StartTime > now.AddMinutes(-1));
            Assert.Equal("A 5", Lines(orderNo));
            // The 20 free A stay in L1; only the handling unit's row moved.
            Assert.Equal("A 20", Stock("L1"));
            // In L2 the moved row is still bound to H1.
            Assert.Equal("H1 5", Stock("L2"));
        }

        [Fact]
        public void GetAuthenticOrder_GivesTheOrderOnlyToAUserWithPermission()
        {
            genericMgr.Create(new OrderMaster { OrderNo = "O1", PartyFrom = "R1", PartyTo = "R2", StartTime = now, WindowTime = now });
            // R2 is the order's PartyTo, which is enough to get it.
            SecurityContextHolder.Set(new User { Id = 2, Permissions = new List<string> { "R2" } });
            Assert.Equal("O1", orderMgr.GetAuthenticOrder("O1").OrderNo);

            SecurityContextHolder.Set(new User { Id = 3, Permissions = new List<string> { "R9" } });
            // Without permission the result is null, not an exception.
            Assert.Null(orderMgr.GetAuthenticOrder("O1"));
        }

        [Fact]
        public void AnOrderWithARoutingGetsItsOperations()
        {
            genericMgr.Create(new RoutingMaster { Code = "RT1" });
            // Operations are stored out of order, both in effect since yesterday.
            genericMgr.Create(new RoutingDetail { Routing = "RT1", Operation = 20, OpReference = "B", StartDate = now.AddDays(-1) });
            genericMgr.Create(new RoutingDetail { Routing = "RT1", Operation = 10, OpReference = "A", StartDate = now.AddDays(-1) });
            // Builds an unsaved production order with one line on the routing given.
            OrderMaster Order(string routing) => new OrderMaster { Type = OrderType.Production, Routing = routing, StartTime = now, OrderDetails = new List<OrderDetail> { new OrderDetail { Item = "A", OrderedQty = 1 } } };

            orderMgr.CreateOrder(Order("RT1"));

            int lineId = Rows<OrderDetail>("from OrderDetail").Single().Id;
            // Each line gets the routing's operations in operation order with their references;
            // the production order is numbered O400000001.
            Assert.Equal(new[] { "O400000001 10 A", "O400000001 20 B" }, Rows<OrderOperation>("from OrderOperation where OrderDetailId = ? order by Operation", lineId).Select(o => o.OrderNo + " " + o.Operation + " " + o.OpReference));
            // RT2 has no routing rows, so the order is refused.
            Assert.Equal("Routing RT2 has no operations in effect.", Assert.Throws<BusinessException>(() => orderMgr.CreateOrder(Order("RT2"))).Message);
        }
    }
}
