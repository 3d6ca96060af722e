/*
 * Exercises the location-stock manager against stored data. Each test creates lots, handling
 * units, plan bills or line stock through genericMgr, calls one operation and reads the rows back
 * in Id order, so the order in which fixtures are created is the order the assertions expect.
 * Order and receipt lines are in BOX with a unit quantity of 2, so one box is 2 EA. Lot quantities
 * and returned InventoryTransaction quantities are in EA, while issue and receipt
 * LocationTransaction rows count boxes. Refused calls are checked to leave stock, transactions and
 * bills as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.BIL;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.VIEW;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    public class LocationDetailMgrTests : TestBase
    {
        private readonly ILocationDetailMgr mgr;
        /// <summary>
        /// Read once per test; the constructor's finance calendar runs 30 days either side of it,
        /// so movements dated now, or five days back in the history test, fall in an open period.
        /// </summary>
        private readonly DateTime now = DateTime.Now;

        public LocationDetailMgrTests()
        {
            mgr = container.Resolve<ILocationDetailMgr>();
            genericMgr.Create(new FinanceCalendar { StartDate = now.AddDays(-30), EndDate = now.AddDays(30) });
            // L1 (region R1) refuses negative stock and L2 (region R2) allows it; the shortfall,
            // negative-fill and backflush tests depend on these two settings.
            genericMgr.Create(new Location { Code = "L1", Region = "R1" });
            genericMgr.Create(new Location { Code = "L2", Region = "R2", AllowNegative = true });
        }

        private LocationLotDetail Lot(string location, decimal qty, Action<LocationLotDetail> set = null)
        {
            // Lots are ATP stock of item I1; the optional action sets further fields before the
            // single Create, since the lot is not saved again.
            var lot = new LocationLotDetail { Location = location, Item = "I1", Qty = qty, IsATP = true };
            set?.Invoke(lot);
            genericMgr.Create(lot);
            return lot;
        }

        private IList<LocationLotDetail> Stock(string location)
        {
            // Ordered by Id, which follows creation order, so index 0 and sequence comparisons
            // refer to the earliest lot first.
            return genericMgr.FindAll<LocationLotDetail>("from LocationLotDetail where Location = ? order by Id", location);
        }

        private IList<LocationTransaction> LocationTransactions()
        {
            // All location transactions in Id order; the empty parameter array matches a query
            // with no placeholder.
            return genericMgr.FindAll<LocationTransaction>("from LocationTransaction order by Id", new object[0]);
        }

        private PlanBill Bill(decimal unitQty)
        {
            // UnitQty converts EA into the bill's unit: with 2, 6 EA settled books 3 on the bill;
            // PlanQty 100 is the base the repack test moves to 104 and 96.
            var planBill = new PlanBill { Party = "S1", BillAddress = "S1", Item = "I1", UnitQty = unitQty, PlanQty = 100 };
            genericMgr.Create(planBill);
            return planBill;
        }

        private static IpDetail Ip(OrderType orderType, string location, params IpDetailInput[] inputs)
        {
            // One BOX is UnitQty 2 EA, so ShipQty 5 asks for 10 EA from the location; a Transfer
            // issue is booked as ISS_TR.
            return new IpDetail { OrderNo = "O1", OrderType = orderType, OrderDetailId = 1, IpNo = "IP1", Item = "I1", Uom = "BOX", BaseUom = "EA", UnitQty = 2, LocationFrom = location, LocationTo = "L9", IpDetailInputs = inputs };
        }

        private ReceiptDetail Receipt(string location, params ReceiptDetailInput[] inputs)
        {
            // A procurement receipt from S1, booked as RCT_PO; ReceiveQty counts boxes, so 5
            // receives 10 EA.
            return new ReceiptDetail { ReceiptNo = "RC1", OrderNo = "O1", OrderType = OrderType.Procurement, OrderDetailId = 1, Item = "I1", Uom = "BOX", BaseUom = "EA", UnitQty = 2, LocationFrom = "S1", LocationTo = location, ReceiptDetailInputs = inputs };
        }

        private static BackflushInput Backflush(BackFlushMethod method, decimal qty, params ProductLineLocationDetail[] lineStock)
        {
            // Qty 3 means 6 EA of material; BOM detail Id 7 is the one the PlanBackflush check
            // reads, and the line's parties R1 become PartyFrom on its location transactions.
            return new BackflushInput
            {
                OrderNo = "WO1", OrderType = OrderType.Production, OrderDetailId = 1, Item = "I1", Uom = "BOX", BaseUom = "EA", Qty = qty, UnitQty = 2,
                ProductLine = "PL1", Location = "L1", OrderBomDetail = new OrderBomDetail { Id = 7, BackFlushMethod = method, Location = "L1" },
                CurrentProductLine = new FlowMaster { Code = "PL1", PartyFrom = "R1", PartyTo = "R1" }, ProductLineLocationDetailList = lineStock
            };
        }

        private ProductLineLocationDetail LineStock(decimal qty, Action<ProductLineLocationDetail> set = null)
        {
            // Line stock of product line PL1 drawn from L1; the action can mark it consignment
            // with a PlanBill before it is saved.
            var detail = new ProductLineLocationDetail { ProductLine = "PL1", Item = "I1", Qty = qty, LocationFrom = "L1" };
            set?.Invoke(detail);
            genericMgr.Create(detail);
            return detail;
        }

        /// <summary>
        /// A handling unit of qty boxes of 2 each; with a location, its stock there.
        /// </summary>
        private void Hu(string huId, decimal qty, string location = null, Action<LocationLotDetail> set = null)
        {
            genericMgr.Create(new Hu { HuId = huId, Item = "I1", LotNo = huId + "L", Uom = "BOX", BaseUom = "EA", UnitQty = 2, Qty = qty });
            if (location != null)
            {
                // Stock of qty boxes at 2 EA each, carrying the HU's lot number huId + "L" as
                // GetHuLocationLotDetail later reports it.
                Lot(location, qty * 2, l => { l.HuId = huId; l.LotNo = huId + "L"; set?.Invoke(l); });
            }
        }

        private string StockOf(string location)
        {
            // Lots in Id order as "HuId qty", with a dash for loose stock and " P" plus the plan
            // bill id for consignment; "- 3,H1 6" is 3 EA loose, then HU H1 with 6 EA.
            return string.Join(",", Stock(location).Select(l => (l.HuId ?? "-") + " " + l.Qty.ToString("0.##") + (l.IsConsignment ? " P" + l.PlanBill : "")));
        }

        private InspectMaster Inspect(decimal qty, string huId = null)
        {
            // Inspect detail Id 5 is in EA with unit quantity 1, so InspectQty counts EA directly;
            // InspectJudge results refer to this Id.
            return new InspectMaster { InspectNo = "INS1", Region = "R1", InspectDetails = new List<InspectDetail> { new InspectDetail { Id = 5, InspectNo = "INS1", Item = "I1", Uom = "EA", BaseUom = "EA", UnitQty = 1, InspectQty = qty, HuId = huId, LocationFrom = "L1" } } };
        }

        [Fact]
        public void GetHuLocationLotDetails_GiveTheStockOfTheUnits()
        {
            genericMgr.Create(new Hu { HuId = "H1", Item = "I1", ItemVersion = "V1" });
            genericMgr.Create(new Hu { HuId = "H2", Item = "I1", ItemVersion = "V2" });
            Lot("L1", 3, l => l.HuId = "H1");
            // H1 and H2 each hold one lot, so the single lookup returns H1's 3 EA and the batch
            // lookup gives each lot the ItemVersion of its Hu record.
            Lot("L1", 5, l => l.HuId = "H2");

            Assert.Equal(3, mgr.GetHuLocationLotDetail("H1").Qty);
            Assert.Null(mgr.GetHuLocationLotDetail("H9"));
            Assert.Equal(new[] { "H1:V1", "H2:V2" }, mgr.GetHuLocationLotDetails(new List<string> { "H1", "H2" }).Select(l => l.HuId + ":" + l.ItemVersion).OrderBy(s => s));
            // An empty id list yields null, not an empty list.
            Assert.Null(mgr.GetHuLocationLotDetails(new List<string>()));

            Lot("L2", 1, l => l.HuId = "H1");
            // A second lot of H1, in L2, makes the single-HU lookup throw, so it expects exactly
            // one lot per HU.
            Assert.Throws<TechnicalException>(() => mgr.GetHuLocationLotDetail("H1"));
        }

        [Fact]
        public void InventoryOut_IssuesOwnStockLotByLotBeforeConsignment()
        {
            int planBill = Bill(1).Id;
            LocationLotDetail consigned = Lot("L1", 5, l => { l.IsConsignment = true; l.PlanBill = planBill; });
            Lot("L1", 4);
            // Creation order matters here: the consigned lot comes first by Id but is issued last.
            Lot("L1", 5);

            // 10 EA are taken from own stock lot by lot, 4 then 5, and only the last 1 EA from the
            // consigned lot, giving -4, -5 and -1, each tagged with the input's WMS sequence.
            IList<InventoryTransaction> result = mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 5, WMSIpSeq = "W1" }));

            Assert.Equal(new decimal[] { -4, -5, -1 }, result.Select(t => t.Qty));
            Assert.All(result, t => Assert.Equal("W1", t.WMSIpSeq));
            Assert.Equal(new[] { consigned.Id }, Stock("L1").Select(l => l.Id));
            // Both own lots are emptied and drop out of the stock query; the consigned lot keeps 5
            // - 1 = 4.
            Assert.Equal(4, Stock("L1")[0].Qty);
            IList<LocationTransaction> transactions = LocationTransactions();
            // Location transactions split by ownership and count boxes: 9 own EA is -4.5 with plan
            // bill 0, 1 consigned EA is -0.5 with its plan bill; there are 3 detail rows for the 3
            // lots touched.
            Assert.Equal(new[] { "ISS_TR Out -4.5 0", "ISS_TR Out -0.5 " + planBill }, transactions.Select(t => t.TransactionType + " " + t.IOType + " " + t.Qty.ToString("0.##") + " " + t.PlanBill));
            Assert.Equal(3, genericMgr.FindAll<LocationTransactionDetail>().Count);

            // A procurement-type issue still returns its -2 EA transaction but adds no location
            // transaction, so the count stays at 2.
            IList<InventoryTransaction> unsaved = mgr.InventoryOut(Ip(OrderType.Procurement, "L1", new IpDetailInput { ShipQty = 1 }));
            Assert.Equal(-2, unsaved.Single().Qty);
            Assert.Equal(2, LocationTransactions().Count);
        }

        [Fact]
        public void InventoryIn_FillsNegativeStockFirstThenMakesALot()
        {
            // L2 allows negative stock, so a lot at -4 can exist before the receipt.
            LocationLotDetail negative = Lot("L2", -4);

            // 10 EA arrive: 4 fill the negative lot up to zero and the other 6 form a new lot
            // under LOT1. That makes two inventory transactions but one location transaction of 5
            // boxes.
            IList<InventoryTransaction> result = mgr.InventoryIn(Receipt("L2", new ReceiptDetailInput { ReceiveQty = 5, LotNo = "LOT1" }));

            Assert.Equal(new decimal[] { 4, 6 }, result.Select(t => t.Qty));
            Assert.Equal(negative.Id, result[0].LocationLotDetailId);
            // The zeroed lot is gone from the stock query, leaving the new lot alone.
            LocationLotDetail lot = Stock("L2").Single();
            Assert.Equal(6, lot.Qty);
            Assert.Equal("LOT1", lot.LotNo);
            LocationTransaction transaction = LocationTransactions().Single();
            Assert.Equal(TransactionType.RCT_PO, transaction.TransactionType);
            Assert.Equal(TransactionIOType.In, transaction.IOType);
            Assert.Equal(5, transaction.Qty);
            Assert.Equal(2, genericMgr.FindAll<LocationTransactionDetail>("from LocationTransactionDetail where LocationTransaction = ?", transaction.Id).Count);
        }

        [Fact]
        public void AMovementOnTheStartOfTheOpenFinancePeriodIsBookedAndAnEarlierOneRefused()
        {
            DateTime start = DateTime.Today.AddDays(-60);
            // An earlier period, from 60 to 31 days back, alongside the constructor's period
            // around today.
            genericMgr.Create(new FinanceCalendar { StartDate = start, EndDate = start.AddDays(29) });
            Lot("L1", 10);

            // Dated exactly on that period's start, the issue of 2 boxes is booked, leaving 10 - 4
            // = 6 EA.
            mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 2 }), start);

            Assert.Equal(6, Stock("L1").Single().Qty);
            // One day before that start is refused with the finance-period message, so the start
            // date itself counts as inside.
            Assert.Contains("小于当前财政月的开始日期", Assert.Throws<BusinessException>(() => mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 1 }), start.AddDays(-1))).Message);
        }

        [Fact]
        public void AShortfallIsRefusedAndLeavesNoRowsUnlessTheLocationAllowsNegativeStock()
        {
            Lot("L1", 2);

            // Two inputs of one box each need 4 EA against 2 EA in stock; the first alone would
            // fit, yet the whole call is refused.
            var e = Assert.Throws<BusinessException>(() => mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 1 }, new IpDetailInput { ShipQty = 1 })));

            Assert.Contains("库存不足", e.Message);
            // Nothing of the first input remains: the lot still has 2 EA and no location
            // transaction or detail is written.
            Assert.Equal(2, Stock("L1").Single().Qty);
            Assert.Empty(LocationTransactions());
            Assert.Empty(genericMgr.FindAll<LocationTransactionDetail>());

            // In L2, which allows negative stock, the same kind of shortfall is booked as a lot of
            // -4 EA without any prior stock.
            mgr.InventoryOut(Ip(OrderType.Transfer, "L2", new IpDetailInput { ShipQty = 2 }));
            Assert.Equal(-4, Stock("L2").Single().Qty);
        }

        [Fact]
        public void FrozenOrOccupiedStockIsRefused()
        {
            Lot("L1", 6, l => { l.HuId = "H1"; l.IsFreeze = true; });
            Lot("L1", 6, l => { l.HuId = "H2"; l.OccupyType = OccupyType.Inspect; l.OccupyReferenceNo = "INS1"; });
            // Every lot in L1 is unusable: H1 is frozen, H2 is occupied by INS1, and the loose 10
            // EA lot is frozen.
            Lot("L1", 10, l => l.IsFreeze = true);

            // Issuing a named HU fails with a message naming the HU, and for an occupied one also
            // the occupying document.
            Assert.Equal("条码H1已经冻结，不能出库。", Assert.Throws<BusinessException>(() => mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 3, HuId = "H1" }))).Message);
            Assert.Equal("条码H2已经被单据INS1占用，不能出库。", Assert.Throws<BusinessException>(() => mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 3, HuId = "H2" }))).Message);
            // A loose request for 2 EA finds nothing it may take and ends as a shortage; all three
            // lots keep their quantities.
            Assert.Contains("库存不足", Assert.Throws<BusinessException>(() => mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 1 }))).Message);
            Assert.Equal(new decimal[] { 6, 6, 10 }, Stock("L1").Select(l => l.Qty));
        }

        [Fact]
        public void BackflushProductMaterial_TakesLineStockThenIssuesTheRestVirtually()
        {
            ProductLineLocationDetail lineStock = LineStock(5);
            Lot("L1", 10);
            BackflushInput backflush = Backflush(BackFlushMethod.BackFlush, 4, lineStock);
            // Same BOM detail with the Flow method, one box.
            BackflushInput flow = Backflush(BackFlushMethod.Flow, 1);

            // The BackFlush input needs 8 EA: the 5 EA of line stock go first, booked at PL1, then
            // the missing 3 EA come from L1, leaving 7.
            IList<InventoryTransaction> result = mgr.BackflushProductMaterial(new List<BackflushInput> { backflush, flow }, now);

            Assert.Equal(new[] { "PL1 -5", "L1 -3" }, result.Select(t => t.Location + " " + t.Qty));
            Assert.Equal(2, backflush.InventoryTransactionList.Count);
            // The Flow input issues nothing and its transaction list stays null.
            Assert.Null(flow.InventoryTransactionList);
            lineStock = genericMgr.FindById<ProductLineLocationDetail>(lineStock.Id);
            Assert.True(lineStock.IsClose);
            // The line stock is fully consumed, so it is closed with nothing left to backflush.
            Assert.Equal(0, lineStock.RemainBackFlushQty);
            Assert.Equal(7, Stock("L1").Single().Qty);
            // Line stock is issued virtually as VI_ProdBackflush from PL1, and the remainder as a
            // work-order issue ISS_WO from L1, both with party R1.
            Assert.Equal(new[] { "VI_ProdBackflush PL1 R1", "ISS_WO L1 R1" }, LocationTransactions().Select(t => t.TransactionType + " " + t.LocationFrom + " " + t.PartyFrom));
            // A single open PlanBackflush for BOM detail 7 is left after the call.
            PlanBackflush planBackflush = genericMgr.FindAll<PlanBackflush>().Single();
            Assert.False(planBackflush.IsClose);
            Assert.Equal(7, planBackflush.OrderBomDetailId);
        }

        [Fact]
        public void ConsumedConsignmentStockIsSettledIntoAnActingBillThatAVoidCancels()
        {
            PlanBill planBill = Bill(2);
            // The plan bill's unit quantity of 2 means 2 EA make one billed unit.
            ProductLineLocationDetail lineStock = LineStock(10, d => { d.IsConsignment = true; d.PlanBill = planBill.Id; });

            // The MES method consumes 3 boxes, or 6 EA, of consigned line stock.
            InventoryTransaction transaction = mgr.BackflushProductMaterial(new List<BackflushInput> { Backflush(BackFlushMethod.MES, 3, lineStock) }, now).Single();

            ActingBill actingBill = genericMgr.FindAll<ActingBill>().Single();
            // 6 EA over unit quantity 2 settle 3 on a new acting bill located at L1, raising the
            // plan bill's ActingQty to 3. The inventory transaction carries -6 EA and an
            // ActingBillQty of 6 EA.
            Assert.Equal(3, actingBill.Qty);
            Assert.Equal("L1", actingBill.Location);
            Assert.Equal(3, genericMgr.FindById<PlanBill>(planBill.Id).ActingQty);
            Assert.Equal(actingBill.Id, transaction.ActingBill);
            Assert.Equal(6, transaction.ActingBillQty);
            Assert.Equal(-6, transaction.Qty);
            Assert.Equal(actingBill.Id, LocationTransactions().Single().ActingBill);

            // A void issue with ShipQty -3 referring to the acting bill reverses it: 6 EA come
            // back into L1, the acting bill is voided and ActingQty returns to 0.
            IpDetail voidIp = Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = -3, ActingBill = actingBill.Id });
            voidIp.IsVoid = true;
            Assert.Equal(-6, mgr.InventoryOut(voidIp).Single().ActingBillQty);
            Assert.True(genericMgr.FindById<ActingBill>(actingBill.Id).IsVoid);
            Assert.Equal(0, genericMgr.FindById<PlanBill>(planBill.Id).ActingQty);
            Assert.Equal(6, Stock("L1").Single().Qty);
        }

        [Fact]
        public void CancelBackflushProductMaterial_PutsTheMaterialBack()
        {
            BackflushInput backflush = Backflush(BackFlushMethod.BackFlush, 3);

            // Cancelling 3 boxes returns 6 EA to L1, where no lot existed, as a single ISS_WO_VOID
            // transaction of 3 boxes.
            IList<InventoryTransaction> result = mgr.CancelBackflushProductMaterial(new List<BackflushInput> { backflush });

            Assert.Equal(6, result.Single().Qty);
            Assert.Equal(6, Stock("L1").Single().Qty);
            LocationTransaction transaction = LocationTransactions().Single();
            Assert.Equal(TransactionType.ISS_WO_VOID, transaction.TransactionType);
            Assert.Equal(3, transaction.Qty);
        }

        [Fact]
        public void InventoryInspect_MovesStockIntoInspectionOccupiedByTheInspectNo()
        {
            Lot("L1", 10);

            // 4 EA leave the qualified lot and enter a new Inspect lot occupied by INS1, booked as
            // an INP_QC_Issue and INP_QC_Receive pair.
            IList<InventoryTransaction> result = mgr.InventoryInspect(Inspect(4));

            Assert.Equal(new decimal[] { -4, 4 }, result.Select(t => t.Qty));
            Assert.Equal(new[] { "6 Qualified None ", "4 Inspect Inspect INS1" }, Stock("L1").Select(l => l.Qty.ToString("0.##") + " " + l.QualityType + " " + l.OccupyType + " " + l.OccupyReferenceNo));
            Assert.Equal(new[] { TransactionType.INP_QC_Issue, TransactionType.INP_QC_Receive }, LocationTransactions().Select(t => t.TransactionType));
            // An inspection without details returns null.
            Assert.Null(mgr.InventoryInspect(new InspectMaster { InspectDetails = new List<InspectDetail>() }));
        }

        [Fact]
        public void InspectJudge_ReleasesInspectStockAsQualifiedOrReject()
        {
            Lot("L1", 10);
            InspectMaster inspect = Inspect(4);
            mgr.InventoryInspect(inspect);

            // Both results refer to detail 5: 3 EA come back as qualified and 1 EA as reject, each
            // as its own lot, and no Inspect lot remains.
            mgr.InspectJudge(inspect, new List<InspectResult> {
                new InspectResult { InspectDetailId = 5, JudgeResult = JudgeResult.Qualified, JudgeQty = 3 },
                new InspectResult { InspectDetailId = 5, JudgeResult = JudgeResult.Rejected, JudgeQty = 1 } });

            Assert.Equal(new[] { "6 Qualified", "3 Qualified", "1 Reject" }, Stock("L1").Select(l => l.Qty.ToString("0.##") + " " + l.QualityType));
            Assert.All(Stock("L1"), l => Assert.Equal(OccupyType.None, l.OccupyType));
            // The first two transactions belong to the inspection; each judgment then books an out
            // of Inspect quality and an in of the judged quality.
            Assert.Equal(new[] { "INP_QUALIFY Out Inspect", "INP_QUALIFY In Qualified", "INP_REJECT Out Inspect", "INP_REJECT In Reject" },
                LocationTransactions().Skip(2).Select(t => t.TransactionType + " " + t.IOType + " " + t.QualityType));
        }

        [Fact]
        public void GetHistoryLocationDetails_GiveTheStockAsItStoodAtTheDate()
        {
            genericMgr.Create(new Hu { HuId = "H1", Item = "I1", LotNo = "HL1", Qty = 2, UnitQty = 2 });
            // Five days back, 10 EA loose and 4 EA in HU H1 (2 boxes) are received; two days back,
            // 4 EA are issued.
            mgr.InventoryIn(Receipt("L1", new ReceiptDetailInput { ReceiveQty = 5 }, new ReceiptDetailInput { ReceiveQty = 2, HuId = "H1" }), now.AddDays(-5));
            mgr.InventoryOut(Ip(OrderType.Transfer, "L1", new IpDetailInput { ShipQty = 2 }), now.AddDays(-2));

            // Each line shows location, item and the total, qualified, ATP and consignment
            // quantities as of the given day.
            Func<int, string> history = days => string.Join(",", mgr.GetHistoryLocationDetails("L1", new List<string> { "I1", "I2" }, now.AddDays(days), null, 0, 0).Select(h => h.Location + " " + h.Item + " " + string.Join(" ", new[] { h.Qty, h.QualifyQty, h.ATPQty, h.CsQty }.Select(q => q.ToString("0.##")))));
            // Three days back the 14 EA received stand; today 14 - 4 = 10; six days back, before
            // the receipt, there is nothing; I2 never has stock and gives no line.
            Assert.Equal("L1 I1 14 14 14 0", history(-3));
            Assert.Equal("L1 I1 10 10 10 0", history(0));
            Assert.Equal("", history(-6));
            // With no location and only the stockless item I2, the result is empty.
            Assert.Empty(mgr.GetHistoryLocationDetails(null, new List<string> { "I2" }, now, null, 0, 0));

            // As of three days back, H1 stands in L1 with lot HL1 and 4 EA, qualified; six days
            // back it has no history.
            HuHistoryInventory hu = mgr.GetHuHistoryLocationDetails("L1", null, now.AddDays(-3)).Single();
            Assert.Equal("L1 I1 H1 HL1 4 Qualified", hu.Location + " " + hu.Item + " " + hu.HuId + " " + hu.LotNo + " " + hu.Qty.ToString("0.##") + " " + hu.QualityType);
            Assert.Empty(mgr.GetHuHistoryLocationDetails("L1", null, now.AddDays(-6)));
        }

        [Fact]
        public void InventoryPack_PacksLooseLotsIntoANewHu()
        {
            // H1 is 3 boxes, or 6 EA, and not yet in any location.
            Hu("H1", 3);
            Lot("L1", 4);
            Lot("L1", 5);

            // Packing draws 6 EA from loose lots in Id order, all 4 of the first and 2 of the
            // second, and books them as one HU lot of 6.
            IList<InventoryTransaction> result = mgr.InventoryPack(new List<InventoryPack> { new InventoryPack { HuId = "H1", Location = "L1" } }, now);

            Assert.Equal(new decimal[] { -4, -2, 6 }, result.Select(t => t.Qty));
            // 3 EA stay loose; the new HU lot takes the lot number H1L from the Hu record, and the
            // HU's status becomes InLocation.
            Assert.Equal("- 3,H1 6", StockOf("L1"));
            Assert.Equal("H1L", mgr.GetHuLocationLotDetail("H1").LotNo);
            Assert.Equal(com.Daldezo.CodeMaster.HuStatus.InLocation, container.Resolve<IHuMgr>().GetHuStatus("H1").Status);
            // The 6 EA count as 3 boxes: out of loose stock without an HU, then into stock under
            // H1.
            Assert.Equal(new[] { "PACK_ISS Out -3 ", "PACK_RCT In 3 H1" }, LocationTransactions().Select(t => t.TransactionType + " " + t.IOType + " " + t.Qty.ToString("0.##") + " " + t.HuId));
        }

        [Fact]
        public void PackingLooseConsignmentOfSeveralPlanBillsSettlesIt()
        {
            Hu("H1", 3);
            // Unit quantities of 1 and 2 let the acting bills show the conversion.
            int planBill1 = Bill(1).Id, planBill2 = Bill(2).Id;
            Lot("L1", 4, l => { l.IsConsignment = true; l.PlanBill = planBill1; });
            Lot("L1", 4, l => { l.IsConsignment = true; l.PlanBill = planBill2; });

            // 6 EA are drawn: 4 from the first consigned lot and 2 from the second, leaving 2 EA
            // on planBill2.
            mgr.InventoryPack(new List<InventoryPack> { new InventoryPack { HuId = "H1", Location = "L1" } }, now);

            // The packed HU holds own stock, so the consumed consignment is settled: 4 EA / 1 = 4
            // on planBill1 and 2 EA / 2 = 1 on planBill2.
            Assert.Equal("- 2 P" + planBill2 + ",H1 6", StockOf("L1"));
            Assert.Equal(new[] { planBill1 + " 4", planBill2 + " 1" }, genericMgr.FindAll<ActingBill>().Select(b => b.PlanBill + " " + b.Qty.ToString("0.##")).OrderBy(b => b));
        }

        [Fact]
        public void PackingAnHuAlreadyInALocationIsRefusedWithTheCollectedMessages()
        {
            Hu("H1", 3, "L1");
            Lot("L1", 10);

            // Both problems come back in one exception, in input order: H1 already sits in L1, and
            // H9 has no Hu record. Stock stays as it was.
            var e = Assert.Throws<BusinessException>(() => mgr.InventoryPack(new List<InventoryPack> {
                new InventoryPack { HuId = "H1", Location = "L1" }, new InventoryPack { HuId = "H9", Location = "L1" } }, now));

            Assert.Equal(new[] { "条码H1已经在库位L1中，不能装箱。", "条码H9不存在。" }, e.GetMessages().Select(m => m.GetMessageString()));
            Assert.Equal("H1 6,- 10", StockOf("L1"));
        }

        [Fact]
        public void InventoryUnPack_TurnsAnHuIntoLooseStock()
        {
            Hu("H1", 3, "L1");

            // The 6 EA of H1 go out as UNPACK under H1 and back in loose as REPACK, and the HU's
            // status returns to None.
            IList<InventoryTransaction> result = mgr.InventoryUnPack(new List<InventoryUnPack> { new InventoryUnPack { HuId = "H1" } });

            Assert.Equal(new decimal[] { -6, 6 }, result.Select(t => t.Qty));
            Assert.Equal("- 6", StockOf("L1"));
            Assert.Equal(com.Daldezo.CodeMaster.HuStatus.None, container.Resolve<IHuMgr>().GetHuStatus("H1").Status);
            Assert.Equal(new[] { "UNPACK Out H1", "REPACK In " }, LocationTransactions().Select(t => t.TransactionType + " " + t.IOType + " " + t.HuId));
        }

        [Fact]
        public void UnpackingConsignedStockNeedsThePermission()
        {
            int planBill = Bill(1).Id;
            Hu("H1", 3, "L1", l => { l.IsConsignment = true; l.PlanBill = planBill; });
            var unPack = new List<InventoryUnPack> { new InventoryUnPack { HuId = "H1" } };

            // Without the permission granted below, unpacking a consigned HU is refused and the
            // stock keeps its HU.
            Assert.Equal("寄售的条码H1不能拆箱。", Assert.Throws<BusinessException>(() => mgr.InventoryUnPack(unPack)).Message);
            Assert.Equal("H1 6 P" + planBill, StockOf("L1"));

            // Granting Client_UnPackAllowCs to user 1 lets the same unpack run; the loose 6 EA
            // keep the plan bill.
            genericMgr.Create(new UserPermissionView { UserId = 1, PermissionCode = "Client_UnPackAllowCs" });
            mgr.InventoryUnPack(unPack);
            Assert.Equal("- 6 P" + planBill, StockOf("L1"));
        }

        [Fact]
        public void InventoryRePack_RepacksOneHuIntoTwo()
        {
            Hu("H1", 3, "L1");
            Hu("H2", 1);
            Hu("H3", 2);

            // Unpacking H1's 6 EA and packing H2 (2 EA) and H3 (4 EA) balance at 6 EA, so the
            // units are regrouped within L1.
            mgr.InventoryRePack(new List<InventoryRePack> {
                new InventoryRePack { HuId = "H1", Type = RePackType.UnPack },
                new InventoryRePack { HuId = "H2", Type = RePackType.Pack },
                new InventoryRePack { HuId = "H3", Type = RePackType.Pack } });

            Assert.Equal("H2 2,H3 4", StockOf("L1"));
            // Each step is booked with party R1, the region of L1.
            Assert.Equal(new[] { "UNPACK Out H1 R1", "REPACK In H2 R1", "REPACK In H3 R1" }, LocationTransactions().Select(t => t.TransactionType + " " + t.IOType + " " + t.HuId + " " + t.PartyFrom));
        }

        [Fact]
        public void RepackRulesTotalsMustAgreeAndConsignedSourcesMergeTheirPlanBills()
        {
            PlanBill planBill1 = Bill(1), planBill2 = Bill(1);
            Hu("H1", 1, "L1", l => { l.IsConsignment = true; l.PlanBill = planBill1.Id; });
            Hu("H2", 2, "L1", l => { l.IsConsignment = true; l.PlanBill = planBill2.Id; });
            Hu("H3", 2);
            Hu("H4", 3);

            // H1 gives 2 EA but H3 needs 4 EA, so the repack is refused because the totals before
            // and after differ.
            var e = Assert.Throws<BusinessException>(() => mgr.InventoryRePack(new List<InventoryRePack> {
                new InventoryRePack { HuId = "H1", Type = RePackType.UnPack }, new InventoryRePack { HuId = "H3", Type = RePackType.Pack } }));
            Assert.Equal("翻箱前的条码数量和翻箱后的条码数量不一致。", e.Message);

            // 2 EA from H1 and 4 EA from H2 fill H4 with exactly 6 EA.
            mgr.InventoryRePack(new List<InventoryRePack> {
                new InventoryRePack { HuId = "H1", Type = RePackType.UnPack }, new InventoryRePack { HuId = "H2", Type = RePackType.UnPack },
                new InventoryRePack { HuId = "H4", Type = RePackType.Pack } });

            // The new HU is consignment under planBill1, the first unpacked HU's bill. The 4 EA
            // from planBill2 move over, so at unit quantity 1 the plan quantities become 100 + 4
            // and 100 - 4.
            Assert.Equal("H4 6 P" + planBill1.Id, StockOf("L1"));
            Assert.Equal(new decimal[] { 104, 96 }, new[] { planBill1.Id, planBill2.Id }.Select(id => genericMgr.FindById<PlanBill>(id).PlanQty));
        }

        [Fact]
        public void InventoryPick_MarksTheHuPickedAndRecordsTheBin()
        {
            Hu("H1", 3, "L1", l => l.Bin = "B1");

            // Picking marks the HU's lot as picked and clears its bin, while the PickTransaction
            // keeps B1, the location and the creating user's name.
            mgr.InventoryPick(new List<InventoryPick> { new InventoryPick { HuId = "H1" } });

            LocationLotDetail lot = mgr.GetHuLocationLotDetail("H1");
            Assert.True(lot.IsPick);
            Assert.Null(lot.Bin);
            PickTransaction pick = genericMgr.FindAll<PickTransaction>().Single();
            Assert.Equal("H1 H1L B1 L1 True Tester", pick.HuId + " " + pick.LotNo + " " + pick.Bin + " " + pick.Location + " " + pick.IsPick + " " + pick.CreateUserName);
        }

        [Fact]
        public void SettleLocaitonLotDetail_TurnsConsignmentIntoOwnedStockWithItsBills()
        {
            // The item's unit EA becomes the BaseUom of the settled lots.
            genericMgr.Create(new Item { Code = "I1", Uom = "EA" });
            PlanBill planBill1 = Bill(2), planBill2 = Bill(1);
            LocationLotDetail lot1 = Lot("L1", 12, l => { l.IsConsignment = true; l.PlanBill = planBill1.Id; });
            LocationLotDetail lot2 = Lot("L1", 5, l => { l.IsConsignment = true; l.PlanBill = planBill2.Id; });

            // Each consigned lot becomes own stock: 12 EA at unit quantity 2 add 6 to planBill1's
            // ActingQty, and 5 EA at 1 add 5 to planBill2's.
            mgr.SettleLocaitonLotDetail(new List<long> { lot1.Id, lot2.Id });

            Assert.Equal("- 12,- 5", StockOf("L1"));
            Assert.All(Stock("L1"), l => Assert.Equal("EA", l.BaseUom));
            Assert.Equal(new decimal[] { 6, 5 }, new[] { planBill1.Id, planBill2.Id }.Select(id => genericMgr.FindById<PlanBill>(id).ActingQty));
            IList<ActingBill> actingBills = genericMgr.FindAll<ActingBill>("from ActingBill order by Id", new object[0]);
            // For each lot in turn there is a consignment issue with no acting bill and a receipt
            // carrying the acting bill created for that lot.
            Assert.Equal(new[] { "ISS_CONSIGNMENT -12 0", "RCT_CONSIGNMENT 12 " + actingBills[0].Id, "ISS_CONSIGNMENT -5 0", "RCT_CONSIGNMENT 5 " + actingBills[1].Id },
                LocationTransactions().Select(t => t.TransactionType + " " + t.Qty.ToString("0.##") + " " + t.ActingBill));
        }

        [Fact]
        public void SettlingALotThatIsNotConsignmentIsRefusedForTheWholeBatch()
        {
            int planBill = Bill(1).Id;
            LocationLotDetail consigned = Lot("L1", 5, l => { l.IsConsignment = true; l.PlanBill = planBill; });
            LocationLotDetail own = Lot("L1", 3);

            // The own lot makes the whole call fail: the consigned lot stays consigned and no
            // acting bill is created, even for the lot listed first.
            Assert.Equal("不是寄售库存不能结算", Assert.Throws<BusinessException>(() => mgr.SettleLocaitonLotDetail(new List<long> { consigned.Id, own.Id })).Message);
            Assert.Equal("- 5 P" + planBill + ",- 3", StockOf("L1"));
            Assert.Empty(genericMgr.FindAll<ActingBill>());
        }
    }
}
