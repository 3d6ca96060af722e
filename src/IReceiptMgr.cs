using System;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service
{
    public interface IReceiptMgr
    {
        /// <summary>
        /// A receipt (not stored) of what the notice's lines (IpMaster.IpDetails) receive now.
        /// </summary>
        ReceiptMaster TransferIp2Receipt(IpMaster ipMaster);

        /// <summary>
        /// Numbers and stores the receipt with its lines and books each line into stock.
        /// </summary>
        void CreateReceipt(ReceiptMaster receiptMaster, DateTime effectiveDate);
    }
}
