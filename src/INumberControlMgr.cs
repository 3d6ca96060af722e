/*
 * Declares how order, receipt and notice numbers are drawn from their master records.
 */
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service
{
    public interface INumberControlMgr
    {
        string GetOrderNo(OrderMaster orderMaster);

        string GetReceiptNo(ReceiptMaster receiptMaster);

        string GetIpNo(IpMaster ipMaster);
    }
}
