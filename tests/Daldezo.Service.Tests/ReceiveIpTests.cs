using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    public class ReceiveIpTests : TestBase
    {
        private readonly IOrderMgr orderMgr;

        public ReceiveIpTests()
        {
            orderMgr = container.Resolve<IOrderMgr>();
            // The calendar spans today, 30 days either side, so anything the service dates now
            // falls inside a period.
            genericMgr.Create(new FinanceCalendar { StartDate = DateTime.Now.AddDays(-30), EndDate = DateTime.Now.AddDays(30) });
            // The regions match the order's PartyFrom and PartyTo, so L1 is the ship-from side and
            // L2 the receiving side.
            genericMgr.Create(new Location { Code = "L1", Region = "R1" });
            genericMgr.Create(new Location { Code = "L2", Region = "R2" });
        }

        /// <summary>
        /// An order in process with a line of qty shipped from L1 to L2, and its notice IP1 with a
        /// line and a location line of that qty.
        /// </summary>
        private IpDetail Notice(decimal qty, OrderType type = OrderType.Transfer, Action<IpMaster> set = null)
        {
            genericMgr.Create(new OrderMaster { OrderNo = "O1", Type = type, Status = OrderStatus.InProcess, Flow = "PL1", PartyFrom = "R1", PartyTo = "R2", StartTime = DateTime.Now, WindowTime = DateTime.Now });
            var orderDetail = new OrderDetail { OrderNo = "O1", OrderType = type, Item = "I1", Uom = "EA", BaseUom = "EA", UnitQty = 1, LocationFrom = "L1", LocationTo = "L2", OrderedQty = qty, ShippedQty = qty };
            genericMgr.Create(orderDetail);
            var ipMaster = new IpMaster { IpNo = "IP1", OrderType = type, PartyFrom = "R1", PartyTo = "R2" };
            // Runs before the insert, so header flags such as IsAsnUniqueReceive or
            // IsReceiveScanHu are stored with the notice.
            set?.Invoke(ipMaster);
            genericMgr.Create(ipMaster);
            // UnitCount 5 is what the unit-count check in the refusal test measures inputs
            // against.
            var ipDetail = new IpDetail { IpNo = "IP1", OrderNo = "O1", OrderType = type, OrderDetailId = orderDetail.Id, Item = "I1", Uom = "EA", BaseUom = "EA", UnitQty = 1, UnitCount = 5, Qty = qty, LocationFrom = "L1", LocationTo = "L2" };
            genericMgr.Create(ipDetail);
            genericMgr.Create(new IpLocationDetail { IpNo = "IP1", IpDetailId = ipDetail.Id, OrderType = type, OrderDetailId = orderDetail.Id, Item = "I1", Qty = qty });
            return ipDetail;
        }

        private static IList<IpDetail> Receive(IpDetail ipDetail, params decimal[] qtys)
        {
            // Clears earlier inputs so a line reused across calls carries only the quantities
            // given here.
            ipDetail.IpDetailInputs = null;
            foreach (decimal qty in qtys)
            {
                // Each quantity is its own input, so 4 and 6 make one receipt line of 10 but two
                // lot rows at the destination.
                ipDetail.AddIpDetailInput(new IpDetailInput { ReceiveQty = qty });
            }
            return new List<IpDetail> { ipDetail };
        }

        private IList<T> Rows<T>(string hql, params object[] values)
        {
            return genericMgr.FindAll<T>(hql, values);
        }

        private string Stock(string location)
        {
            // Ordered by Id so rows read in creation order, and "0.##" drops trailing zeros: 4.00
            // prints as "4".
            return string.Join(",", Rows<LocationLotDetail>("from LocationLotDetail where Location = ? order by Id", location).Select(l => l.Item + " " + l.Qty.ToString("0.##")));
        }

        [Fact]
        public void ReceiveIp_PutsTheStockAtTheDestinationWritesTheReceiptAndClosesNoticeOrderAndSequence()
        {
            IpDetail ipDetail = Notice(10, set: m => m.SequenceNo = "S1");
            genericMgr.Create(new SequenceMaster { SequenceNo = "S1", Status = SequenceStatus.Submit });
            genericMgr.Create(new SequenceDetail { SequenceNo = "S1", OrderNo = "O1" });

            ReceiptMaster receiptMaster = orderMgr.ReceiveIp(Receive(ipDetail, 4, 6));

            // Transfer receipts are expected to number from R200000001, production receipts
            // (below) from R400000001.
            Assert.Equal("R200000001", receiptMaster.ReceiptNo);
            Assert.Equal("I1 4,I1 6", Stock("L2"));
            ReceiptDetail receiptDetail = Rows<ReceiptDetail>("from ReceiptDetail").Single();
            Assert.Equal(new object[] { "R200000001", "IP1", ipDetail.Id, 10m }, new object[] { receiptDetail.ReceiptNo, receiptDetail.IpNo, receiptDetail.IpDetailId, receiptDetail.ReceivedQty });
            Assert.Equal(10, Rows<OrderDetail>("from OrderDetail").Single().ReceivedQty);
            IpDetail received = Rows<IpDetail>("from IpDetail").Single();
            Assert.True(received.IsClose);
            Assert.Equal(10, received.ReceivedQty);
            Assert.True(Rows<IpLocationDetail>("from IpLocationDetail").Single().IsClose);
            Assert.Equal(IpStatus.Closed, genericMgr.FindById<IpMaster>("IP1").Status);
            Assert.Equal("Tester", genericMgr.FindById<IpMaster>("IP1").CloseUserName);
            Assert.Equal(OrderStatus.Close, genericMgr.FindById<OrderMaster>("O1").Status);
            Assert.Equal(SequenceStatus.Close, genericMgr.FindById<SequenceMaster>("S1").Status);
            Assert.True(Rows<SequenceDetail>("from SequenceDetail").Single().IsClose);
        }

        [Fact]
        public void APartialReceiptLeavesTheOrderAndTheLineOpen()
        {
            IpDetail ipDetail = Notice(10);

            orderMgr.ReceiveIp(Receive(ipDetail, 6));

            Assert.Equal("I1 6", Stock("L2"));
            IpDetail open = Rows<IpDetail>("from IpDetail").Single();
            Assert.False(open.IsClose);
            // 10 shipped minus 6 received leaves 4 still to receive on the location line.
            Assert.Equal(4, Rows<IpLocationDetail>("from IpLocationDetail").Single().RemainReceiveQty);
            Assert.Equal(OrderStatus.InProcess, genericMgr.FindById<OrderMaster>("O1").Status);
            Assert.Equal(IpStatus.Submit, genericMgr.FindById<IpMaster>("IP1").Status);

            // Uses the line read back after the first receipt; the second receipt adds a new lot
            // row rather than topping up the first.
            orderMgr.ReceiveIp(Receive(open, 4));
            Assert.Equal("I1 6,I1 4", Stock("L2"));
            Assert.True(Rows<IpDetail>("from IpDetail").Single().IsClose);
            Assert.Equal(OrderStatus.Close, genericMgr.FindById<OrderMaster>("O1").Status);
            Assert.Equal(IpStatus.Closed, genericMgr.FindById<IpMaster>("IP1").Status);
        }

        [Fact]
        public void APartialReceiptOfAUniqueReceiptNoticeLeavesAGapLineForTheRest()
        {
            // With unique receipt, a partial receipt closes the notice at once and moves the
            // shortfall, 10 - 6 = 4, onto an open gap line that points at the original line and
            // the receipt.
            IpDetail ipDetail = Notice(10, set: m => m.IsAsnUniqueReceive = true);

            ReceiptMaster receiptMaster = orderMgr.ReceiveIp(Receive(ipDetail, 6));

            IpDetail gap = Rows<IpDetail>("from IpDetail where Type = ?", IpDetailType.Gap).Single();
            Assert.Equal(new object[] { 4m, ipDetail.Id, receiptMaster.ReceiptNo, false }, new object[] { gap.Qty, gap.GapIpDetailId, gap.GapReceiptNo, gap.IsClose });
            Assert.Equal(4, Rows<IpLocationDetail>("from IpLocationDetail where IpDetailId = ?", gap.Id).Single().Qty);
            Assert.True(Rows<IpDetail>("from IpDetail where Id = ?", ipDetail.Id).Single().IsClose);
            Assert.Equal(IpStatus.Closed, genericMgr.FindById<IpMaster>("IP1").Status);
        }

        [Fact]
        public void AStandardPackGapGoesBackToTheLocationItWasShippedFrom()
        {
            // With StandardPack the 3 not received (10 - 7) goes straight back to L1 and the gap
            // line is closed.
            IpDetail ipDetail = Notice(10, set: m => { m.IsAsnUniqueReceive = true; m.ReceiveGapTo = ReceiveGapTo.StandardPack; });

            orderMgr.ReceiveIp(Receive(ipDetail, 7));

            Assert.Equal("I1 7", Stock("L2"));
            Assert.Equal("I1 3", Stock("L1"));
            Assert.True(Rows<IpDetail>("from IpDetail where Type = ?", IpDetailType.Gap).Single().IsClose);
        }

        [Fact]
        public void MoreThanShippedAnInputOffTheUnitCountOrSeveralNoticesAreRefused()
        {
            IpDetail ipDetail = Notice(10, set: m => m.IsReceiveFulfillUC = true);

            Assert.Equal("Notice IP1: the quantity received of item I1 exceeds the quantity shipped.",
                Assert.Throws<BusinessException>(() => orderMgr.ReceiveIp(Receive(ipDetail, 15))).Message);
            Assert.Equal("The quantity received of item I1 is not a multiple of its unit count 5.",
                Assert.Throws<BusinessException>(() => orderMgr.ReceiveIp(Receive(ipDetail, 7))).Message);
            // A list spanning two notices (IP1 and IP2) is refused as a technical error, not a
            // business one.
            Assert.Throws<TechnicalException>(() => orderMgr.ReceiveIp(new List<IpDetail> { ipDetail, new IpDetail { IpNo = "IP2" } }));

            // None of the three refusals leaves stock, a receipt or a received quantity behind.
            Assert.Equal("", Stock("L2"));
            Assert.Empty(Rows<ReceiptMaster>("from ReceiptMaster"));
            Assert.Equal(0, Rows<OrderDetail>("from OrderDetail").Single().ReceivedQty);
        }

        [Fact]
        public void AScheduleLineNoticeSpreadsTheQtyOverTheAggregateLinesOldestFirst()
        {
            // The notice carries 35 under EXT1 / 10, so only lines whose external sequence starts
            // with "10-" take part.
            IpDetail ipDetail = Notice(35, OrderType.ScheduleLine);
            ipDetail.ExternalOrderNo = "EXT1";
            ipDetail.ExternalSequence = "10";
            OrderDetail Line(string extSeq, decimal shipped, int days, ScheduleType scheduleType = ScheduleType.Aggregate)
            {
                var line = new OrderDetail { OrderNo = "O1", OrderType = OrderType.ScheduleLine, Item = "I1", ExternalOrderNo = "EXT1", ExternalSequence = extSeq, ScheduleType = scheduleType, ShippedQty = shipped, EndDate = DateTime.Today.AddDays(days) };
                genericMgr.Create(line);
                return line;
            }
            // "other" is due soonest but belongs to sequence 11, and "firm" has schedule type 0
            // rather than Aggregate; neither takes any quantity.
            OrderDetail late = Line("10-2", 25, 9), early = Line("10-1", 10, 2), other = Line("11-1", 50, 1), firm = Line("10-3", 50, 0, 0);

            orderMgr.ReceiveIp(Receive(ipDetail, 30));

            // 30 fills the earliest line (due in 2 days, 10 shipped) and puts the remaining 20 on
            // the later one (25 shipped).
            Assert.Equal(new[] { 10m, 20m, 0m, 0m }, new[] { early, late, other, firm }.Select(l => genericMgr.FindAll<decimal>("select ReceivedQty from OrderDetail where Id = ?", l.Id).Single()));
            Assert.Equal("I1 30", Stock("L2"));

            // Only 5 of the 35 is left on the notice, so 10 more is refused.
            Assert.Equal("Notice IP1: the quantity received of item I1 exceeds the quantity shipped.",
                Assert.Throws<BusinessException>(() => orderMgr.ReceiveIp(Receive(ipDetail, 10))).Message);
        }

        [Fact]
        public void AProductionNoticeReceivesTheOrderAndBackflushesItsMaterial()
        {
            IpDetail ipDetail = Notice(10, OrderType.Production);
            genericMgr.Create(new FlowMaster { Code = "PL1", Type = OrderType.Production, PartyFrom = "R1", PartyTo = "R1" });
            // 20 of C1 for an order of 10 is 2 per parent, so receiving 5 backflushes 10 and L1
            // drops from 50 to 40.
            genericMgr.Create(new OrderBomDetail { OrderNo = "O1", OrderDetailId = ipDetail.OrderDetailId.Value, Item = "C1", Uom = "EA", UnitQty = 1, OrderedQty = 20, Location = "L1", BackFlushMethod = BackFlushMethod.BackFlush });
            genericMgr.Create(new LocationLotDetail { Location = "L1", Item = "C1", Qty = 50, IsATP = true });

            ReceiptMaster receiptMaster = orderMgr.ReceiveIp(Receive(ipDetail, 5));

            Assert.Equal("R400000001", receiptMaster.ReceiptNo);
            Assert.Equal("I1 5", Stock("L2"));
            Assert.Equal("C1 40", Stock("L1"));
            Assert.Equal(5, Rows<OrderDetail>("from OrderDetail").Single().ReceivedQty);
            // The receipt of the finished item is written before the material issue.
            Assert.Equal(new[] { TransactionType.RCT_WO, TransactionType.ISS_WO }, Rows<LocationTransaction>("from LocationTransaction order by Id").Select(t => t.TransactionType));
        }

        [Fact]
        public void AHandlingUnitInTransitIsReceivedOnlyAtTheEndOfItsNotice()
        {
            IpDetail ipDetail = Notice(5, set: m => m.IsReceiveScanHu = true);
            genericMgr.Create(new Hu { HuId = "H1", Item = "I1", LotNo = "LOT1", Uom = "EA", BaseUom = "EA", UnitQty = 1, Qty = 5 });
            IpLocationDetail shipped = Rows<IpLocationDetail>("from IpLocationDetail").Single();
            shipped.HuId = "H1";
            shipped.LotNo = "LOT1";
            genericMgr.Update(shipped);
            var elsewhere = new ReceiptDetail { ReceiptNo = "RC1", OrderNo = "O9", OrderType = OrderType.Procurement, Item = "I1", Uom = "EA", BaseUom = "EA", UnitQty = 1, LocationTo = "L1", ReceiptDetailInputs = new List<ReceiptDetailInput> { new ReceiptDetailInput { ReceiveQty = 5, HuId = "H1" } } };

            // While the notice is open, H1 counts as in transit from L1 to L2, so an unrelated
            // receipt into L1 cannot put it into stock.
            Assert.Equal("条码H1是从库位L1到库位L2的在途库存，不能重复入库。", Assert.Throws<BusinessException>(() => container.Resolve<ILocationDetailMgr>().InventoryIn(elsewhere)).Message);

            ipDetail.AddIpDetailInput(new IpDetailInput { ReceiveQty = 5, HuId = "H1", LotNo = "LOT1" });
            orderMgr.ReceiveIp(new List<IpDetail> { ipDetail });
            Assert.Equal("H1 5", string.Join(",", Rows<LocationLotDetail>("from LocationLotDetail where Location = ?", "L2").Select(l => l.HuId + " " + l.Qty.ToString("0.##"))));
        }

        [Fact]
        public void AScannedHandlingUnitThatWasNotShippedGivesAGapLineInTheBaseUnit()
        {
            // IsReceiveExceed lets more be received than was shipped; the line is 5 BOX of 2 EA
            // each.
            IpDetail ipDetail = Notice(10, set: m => { m.IsReceiveScanHu = true; m.IsReceiveExceed = true; });
            ipDetail.Uom = "BOX";
            ipDetail.UnitQty = 2;
            ipDetail.Qty = 5;
            genericMgr.Update(ipDetail);
            IpLocationDetail shipped = Rows<IpLocationDetail>("from IpLocationDetail").Single();
            shipped.HuId = "H1";
            shipped.LotNo = "LOT1";
            genericMgr.Update(shipped);
            genericMgr.Create(new Hu { HuId = "H1", Item = "I1", LotNo = "LOT1", Uom = "BOX", BaseUom = "EA", UnitQty = 2, Qty = 5 });
            genericMgr.Create(new Hu { HuId = "H2", Item = "I1", LotNo = "LOT2", Uom = "BOX", BaseUom = "EA", UnitQty = 2, Qty = 3 });
            ipDetail.AddIpDetailInput(new IpDetailInput { ReceiveQty = 5, HuId = "H1", LotNo = "LOT1" });
            // H2 was never on the notice, so 5 + 3 = 8 BOX come in against 5 shipped.
            ipDetail.AddIpDetailInput(new IpDetailInput { ReceiveQty = 3, HuId = "H2", LotNo = "LOT2" });

            orderMgr.ReceiveIp(new List<IpDetail> { ipDetail });

            IpDetail gap = Rows<IpDetail>("from IpDetail where Type = ?", IpDetailType.Gap).Single();
            // The gap line is in the line's unit, -3 BOX, while its location line is in the base
            // unit, -3 × 2 = -6 EA.
            Assert.Equal(-3, gap.Qty);
            Assert.Equal(-6, Rows<IpLocationDetail>("from IpLocationDetail where IpDetailId = ?", gap.Id).Single().Qty);
        }

        [Fact]
        public void AQuickProductionOrderWithItsLocationsOnTheHeaderIsReceivedIntoItsLocationTo()
        {
            genericMgr.Create(new FlowMaster { Code = "PL1", Type = OrderType.Production, PartyFrom = "R1", PartyTo = "R1" });
            // The locations sit only on the header; the line has none of its own.
            var orderMaster = new OrderMaster { Flow = "PL1", Type = OrderType.Production, IsQuick = true, PartyFrom = "R1", PartyTo = "R1", LocationFrom = "L1", LocationTo = "L2", StartTime = DateTime.Now, WindowTime = DateTime.Now,
                OrderDetails = new List<OrderDetail> { new OrderDetail { Item = "I1", Uom = "EA", OrderedQty = 5 } } };

            // A quick order is received as part of its creation, without a separate receive call.
            orderMgr.CreateOrder(orderMaster);

            Assert.Equal("I1 5", Stock("L2"));
            Assert.Equal("L2", Rows<ReceiptDetail>("from ReceiptDetail").Single().LocationTo);
        }
    }
}
