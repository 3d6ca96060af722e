/*
 * Declares a lookup of a routing's detail rows, taking a nullable effective date.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.Entity.PRD;

namespace com.Daldezo.Service
{
    public interface IRoutingMgr
    {
        IList<RoutingDetail> GetRoutingDetails(string routing, DateTime? effectiveDate);
    }
}
