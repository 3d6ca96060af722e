/*
 * Part of the order manager that backflushes a van's production orders and wraps IP receiving.
 * BackflushVan runs only when the order's flow is the mapped van line. It first backflushes the
 * matching closed cab and chassis orders one detail at a time, then the given non-zero details of
 * the van order itself. GetReleasedOrStartedOrderCount counts queued orders ahead on a flow, and
 * the ReceiveIp overloads fill in defaults before delegating.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Castle.Services.Transaction;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.CUST;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Service.Impl
{
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        #region 私有方法
        /// <summary>
        /// Backflushes the van's cab and chassis production orders and then the given order lines,
        /// but only when the order belongs to the mapped line; otherwise nothing happens.
        /// </summary>
        private void BackflushVan(ProductLineMap productLineMap, IList<OrderDetail> nonZeroOrderDetailList, ReceiptMaster receiptMaster, OrderMaster orderMaster)
        {
            if (productLineMap.ProductLine == orderMaster.Flow)
            {
                // Only closed cab or chassis production orders of this van (same trace code) are
                // picked up, so open ones and those of other vans are not backflushed here.
                IList<string> orderNoList = genericMgr.FindAll<string>(
                    "select OrderNo from OrderMaster where Type = ? and Flow in (?,?) and Status = ? and TraceCode = ?",
                    new object[] { com.Daldezo.CodeMaster.OrderType.Production,
                        productLineMap.CabFlow,
                        productLineMap.ChassisFlow, 
                        com.Daldezo.CodeMaster.OrderStatus.Close, orderMaster.TraceCode });
                // Without this guard an empty list would leave each query as just ")", which is
                // not valid HQL.
                if (orderNoList != null && orderNoList.Count > 0)
                {
                    string orderDetailHql = string.Empty;
                    string receiptDetailHql = string.Empty;
                    IList<object> param = new List<object>();

                    #region 准备查询和铁架的OrderDetailList
                    foreach (string orderNo in orderNoList)
                    {
                        // The first order number opens the IN list and each later one appends a
                        // placeholder, so the placeholders match param; three order numbers give
                        // "in (?,?,?)" with three values.
                        if (orderDetailHql == string.Empty)
                        {
                            orderDetailHql = "from OrderDetail where OrderNo in (?";
                            receiptDetailHql = "from ReceiptDetail where OrderNo in (?";
                        }
                        else
                        {
                            orderDetailHql += ",?";
                            receiptDetailHql += ",?";
                        }
                        param.Add(orderNo);
                    }
                    orderDetailHql += ")";
                    receiptDetailHql += ")";


                    // Both queries were built with identical placeholders, so the same parameter
                    // array serves each.
                    IList<OrderDetail> toBackflushOrderDetailList = genericMgr.FindAll<OrderDetail>(orderDetailHql, param.ToArray());
                    IList<ReceiptDetail> receiptDetailList = genericMgr.FindAll<ReceiptDetail>(receiptDetailHql, param.ToArray());
                    #endregion

                    #region 逐个创建OrderInput,Backflush
                    foreach (OrderDetail subOrderDetail in toBackflushOrderDetailList)
                    {
                        OrderDetailInput orderDetailInput = new OrderDetailInput();
                        // The full ordered quantity is received, so every cab or chassis detail is
                        // backflushed completely.
                        orderDetailInput.ReceiveQty = subOrderDetail.OrderedQty;
                        subOrderDetail.AddOrderDetailInput(orderDetailInput);
                        // Receipt details are matched by item alone across every listed order's
                        // receipts, not by the detail's own order number.
                        orderDetailInput.ReceiptDetails = (from r in receiptDetailList
                                                           where r.Item == subOrderDetail.Item
                                                           select r).ToList();
                        // Each detail goes through BackflushProductOrder in its own one-element
                        // list, always under the van's orderMaster.
                        IList<OrderDetail> orderDetailList = new List<OrderDetail>();
                        orderDetailList.Add(subOrderDetail);
                        //开始Productbackflush
                        productionLineMgr.BackflushProductOrder(orderDetailList, orderMaster, DateTime.Now);
                    }
                    #endregion
                }

                #region 释放非零件
                // This runs even when no closed cab or chassis order was found.
                foreach (OrderDetail orderDetail in nonZeroOrderDetailList)
                {
                    // Each detail must already carry at least one OrderDetailInput, otherwise
                    // indexing the first one throws.
                    OrderDetailInput orderDetailInput = orderDetail.OrderDetailInputs[0];
                    orderDetailInput.ReceiptDetails = (from r in receiptMaster.ReceiptDetails
                                                       where r.Item == orderDetail.Item
                                                       select r).ToList();
                }
                // After the receipt details are attached, all non-zero details are backflushed
                // together in one call.
                productionLineMgr.BackflushProductOrder(nonZeroOrderDetailList, orderMaster, DateTime.Now); 
                #endregion
            }
        }
        /// <summary>
        /// Counts orders of the same type and flow that are Submit or InProcess, not paused, with
        /// sequence at or below this one's; the order itself is included when it qualifies. The
        /// count query yields one row, whose first element is returned.
        /// </summary>
        private long GetReleasedOrStartedOrderCount(OrderMaster orderMaster)
        {
            string hql = "select count(*) as counter from OrderMaster where Type = ? and Flow = ? and Status in (?, ?) and Sequence <= ? and IsPause = ?";
            return genericMgr.FindAll<long>(hql, new object[] { orderMaster.Type, orderMaster.Flow, OrderStatus.Submit, OrderStatus.InProcess, orderMaster.Sequence, false })[0];
        }
        #endregion

        #region ReceiveIp
        /// <summary>
        /// Requires joins a running transaction or starts one; this overload stamps DateTime.Now as
        /// the effective date.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList)
        {
            return this.ReceiveIp(ipDetailList, DateTime.Now);
        }

        [Transaction(TransactionMode.Requires)]
        public ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList, DateTime effectiveDate)
        {
            // Passes true as the middle argument of the three-argument overload, which does the
            // receiving.
            return this.ReceiveIp(ipDetailList, true, effectiveDate);
        }
        #endregion
    }
}
