/*
 * Declares order services: creating orders and requisitions, editing lines and bindings, rounding
 * quantities, receiving shipping notices and pausing production orders. It also declares building
 * transfer and procurement orders from spreadsheets, handling-unit lists or free lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Service
{
    public interface IOrderMgr
    {
        void CreateOrder(OrderMaster orderMaster);

        /// <summary>
        /// A requisition list can be created from a loaded order or from its number, and each
        /// overload returns an array of strings.
        /// </summary>
        string[] CreateRequisitionList(OrderMaster orderMaster);

        string[] CreateRequisitionList(string orderNo);

        void DeleteOrderDetails(IList<int> orderDetailIds);

        void BatchUpdateOrderBindings(string orderNo, IList<OrderBinding> addOrderBindingList, IList<OrderBinding> deleteOrderBindingList);

        void AddOrderBindings(string orderNo, IList<OrderBinding> orderBindingList);

        void DeleteOrderBindings(IList<int> orderBindingIds);

        /// <summary>
        /// Rounding is offered for an order line and for a flow line, each given the quantity to
        /// round.
        /// </summary>
        decimal GetRoundOrderQty(OrderDetail orderDetail, decimal orderQty);

        decimal GetRoundOrderQty(FlowDetail flowDetail, decimal orderQty);

        void ReCreateBindOrder(OrderBinding orderBinding);

        /// <summary>
        /// Receiving takes the notice lines to receive. The overloads add an effective date and a
        /// flag named isCheckKitTraceItem, and each overload returns a receipt.
        /// </summary>
        ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList);

        ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList, DateTime effectiveDate);

        ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList, bool isCheckKitTraceItem, DateTime effectiveDate);

        void CleanOrder(List<string> flowCodeList);

        void PauseProductOrder(string orderNo, int? pauseOperation);

        void PauseProductOrder(OrderMaster orderMaster, int? pauseOperation);

        void CreateInspectTransfer(Location location, IList<InspectDetail> inspectDetailList);

        /// <summary>
        /// Spreadsheet imports read the given stream; this one returns an array, while the others
        /// return a single string.
        /// </summary>
        string[] CreateEmTransferOrderFromXls(Stream inputStream);

        string CreateTransferOrderFromXls(Stream inputStream, string regionFromCode, string regionToCode, DateTime effectiveDate);

        string CreateFreeTransferOrderMaster(string regionFromCode, string regionToCode, IList<OrderDetail> orderDetailList, DateTime effectiveDate);

        string CreateProcurementOrderFromXls(Stream inputStream, string flowCode, string extOrderNo, string refOrderNo, DateTime startTime, DateTime windowTime, com.Daldezo.CodeMaster.OrderPriority priority);

        string CreateHuTransferOrder(string flowCode, IList<string> huIdList, DateTime effectiveDate);

        OrderMaster GetAuthenticOrder(string orderNo);
    }
}
