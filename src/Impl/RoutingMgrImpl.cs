/*
 * Finds the detail rows of one routing that are in effect on a date, by building an NHibernate
 * criteria that the injected query manager runs.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.Entity.PRD;
using NHibernate;
using NHibernate.Criterion;

namespace com.Daldezo.Service.Impl
{
    public class RoutingMgrImpl : BaseMgr, IRoutingMgr
    {
        private IQueryMgr queryMgr;

        public IQueryMgr QueryMgr
        {
            get { return queryMgr; }
            set { queryMgr = value; }
        }

        public IList<RoutingDetail> GetRoutingDetails(string routing, DateTime? effectiveDate)
        {
            // No date given means the current local time.
            if (!effectiveDate.HasValue) effectiveDate = DateTime.Now;
            var criteria = DetachedCriteria.For<RoutingDetail>();
            // Both date bounds are inclusive, and a null EndDate means the row never expires.
            criteria
                .Add(Expression.Eq("Routing", routing))
                .Add(Expression.Le("StartDate", effectiveDate))
                .Add(Expression.Or(Expression.Ge("EndDate", effectiveDate), Expression.IsNull("EndDate")));

            return QueryMgr.FindAll<RoutingDetail>(criteria);
        }
    }
}
