using System;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service
{
    public interface IIpMgr
    {
        /// <summary>
        /// A notice (not stored) shipping the lines of the order: a line per order line, an input per
        /// order line input (the ordered quantity when the line has none).
        /// </summary>
        IpMaster TransferOrder2Ip(OrderMaster orderMaster);

        /// <summary>
        /// Numbers and stores the notice with its lines, issues their inputs from stock and stores
        /// what was issued as the lines' location lines.
        /// </summary>
        void CreateIp(IpMaster ipMaster, DateTime effectiveDate);

        /// <summary>
        /// Closes the notice when none of its lines is open any more.
        /// </summary>
        void TryCloseIp(IpMaster ipMaster);
    }
}
