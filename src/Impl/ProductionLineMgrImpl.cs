/*
 * Works out how much component material the received quantities of production order lines consume,
 * and books it through the location detail manager. BackflushProductOrder turns every input of
 * every order line into one backflush record per BOM line of that order line. It collects all of
 * these records and passes them on in a single call, together with the open stock already fed to
 * the production line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// Castle applies the Transaction attribute on the methods only when the class carries this
    /// attribute.
    /// </summary>
    [Transactional]
    public class ProductionLineMgrImpl : BaseMgr, IProductionLineMgr
    {
        /// <summary>
        /// Must be set before BackflushProductOrder runs, which reads from it straight away.
        /// </summary>
        public IGenericMgr genericMgr { get; set; }
        public ILocationDetailMgr locationDetailMgr { get; set; }

        /// <summary>
        /// For each input of each order line, every BOM line of that order line consumes its share
        /// of the quantity received (the BOM line's OrderedQty per unit of the order line), first
        /// from the stock fed to the production line (the order's flow).
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void BackflushProductOrder(IList<OrderDetail> orderDetailList, OrderMaster orderMaster, DateTime effectiveDate)
        {
            // The flow of the order is the production line, so it is loaded once and shared by
            // every record.
            FlowMaster productLine = genericMgr.FindById<FlowMaster>(orderMaster.Flow);
            IList<BackflushInput> backflushInputList = new List<BackflushInput>();
            foreach (OrderDetail orderDetail in orderDetailList)
            {
                // The BOM lines are queried from storage each time and do not come from any cached
                // OrderBomDetails list.
                IList<OrderBomDetail> orderBomDetailList = genericMgr.FindAll<OrderBomDetail>("from OrderBomDetail where OrderDetailId = ?", orderDetail.Id);
                foreach (OrderDetailInput orderDetailInput in orderDetail.OrderDetailInputs)
                {
                    // Only the first linked receipt line is used. Without one, the record gets a
                    // null receipt number and zero ids.
                    ReceiptDetail receiptDetail = orderDetailInput.ReceiptDetails == null ? null : orderDetailInput.ReceiptDetails.FirstOrDefault();
                    foreach (OrderBomDetail orderBomDetail in orderBomDetailList)
                    {
                        // Qty scales the BOM line by the received share. For example, a BOM
                        // OrderedQty of 20 on an order line of 10, with 3 received, gives 20 / 10
                        // × 3 = 6.
                        backflushInputList.Add(new BackflushInput
                        {
                            ProductLine = orderMaster.Flow,
                            CurrentProductLine = productLine,
                            OrderNo = orderMaster.OrderNo,
                            OrderType = orderMaster.Type,
                            OrderSubType = orderMaster.SubType,
                            OrderDetailId = orderDetail.Id,
                            OrderDetailSequence = orderDetail.Sequence,
                            OrderBomDetail = orderBomDetail,
                            ReceiptNo = receiptDetail == null ? null : receiptDetail.ReceiptNo,
                            ReceiptDetailId = receiptDetail == null ? 0 : receiptDetail.Id,
                            ReceiptDetailSequence = receiptDetail == null ? 0 : receiptDetail.Sequence,
                            IpNo = orderDetailInput.IpNo,
                            TraceCode = orderMaster.TraceCode,
                            FGItem = orderDetail.Item,
                            Item = orderBomDetail.Item,
                            Location = orderBomDetail.Location,
                            Uom = orderBomDetail.Uom,
                            UnitQty = orderBomDetail.UnitQty,
                            Qty = orderBomDetail.OrderedQty / orderDetail.OrderedQty * orderDetailInput.ReceiveQty,
                            ProductLineLocationDetailList = genericMgr.FindAll<ProductLineLocationDetail>("from ProductLineLocationDetail where ProductLine = ? and Item = ? and IsClose = ? order by Id",
                                new object[] { orderMaster.Flow, orderBomDetail.Item, false })
                        });
                    }
                }
            }
            // If there are no inputs or no BOM lines, an empty list is passed.
            locationDetailMgr.BackflushProductMaterial(backflushInputList, effectiveDate);
        }
    }
}
