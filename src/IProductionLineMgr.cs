using System;
using System.Collections.Generic;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service
{
    public interface IProductionLineMgr
    {
        /// <summary>
        /// Consumes the material of the BOM of each order line for what its inputs received.
        /// </summary>
        void BackflushProductOrder(IList<OrderDetail> orderDetailList, OrderMaster orderMaster, DateTime effectiveDate);
    }
}
