using System;
using System.Collections.Generic;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Service
{
    public interface IOrderMgr
    {
        void CreateOrder(OrderMaster orderMaster);

        void DeleteOrderDetails(IList<int> orderDetailIds);

        void BatchUpdateOrderBindings(string orderNo, IList<OrderBinding> addOrderBindingList, IList<OrderBinding> deleteOrderBindingList);

        void AddOrderBindings(string orderNo, IList<OrderBinding> orderBindingList);

        void DeleteOrderBindings(IList<int> orderBindingIds);

        decimal GetRoundOrderQty(OrderDetail orderDetail, decimal orderQty);

        decimal GetRoundOrderQty(FlowDetail flowDetail, decimal orderQty);

        void ReCreateBindOrder(OrderBinding orderBinding);

        ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList);

        ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList, DateTime effectiveDate);

        ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList, bool isCheckKitTraceItem, DateTime effectiveDate);

        void CleanOrder(List<string> flowCodeList);

        void PauseProductOrder(string orderNo, int? pauseOperation);

        void PauseProductOrder(OrderMaster orderMaster, int? pauseOperation);
    }
}
