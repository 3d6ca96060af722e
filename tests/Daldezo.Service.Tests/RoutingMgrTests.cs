/*
 * Checks that routing steps are filtered by routing code and by date, seeding five rows through
 * the generic manager and querying the resolved routing manager at two dates.
 */
using System;
using System.Linq;
using com.Daldezo.Entity.PRD;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    public class RoutingMgrTests : TestBase
    {
        [Fact]
        public void GetRoutingDetails_ReturnsTheStepsValidAtTheDate()
        {
            DateTime now = DateTime.Now;
            genericMgr.Create(new RoutingDetail { Routing = "R1", Operation = 10, StartDate = now.AddDays(-10), EndDate = now.AddDays(10) });
            genericMgr.Create(new RoutingDetail { Routing = "R1", Operation = 20, StartDate = now.AddDays(-10), EndDate = now.AddDays(-1) });
            // With no end date, this step is expected at both queried dates.
            genericMgr.Create(new RoutingDetail { Routing = "R1", Operation = 30, StartDate = now.AddDays(-10) });
            genericMgr.Create(new RoutingDetail { Routing = "R1", Operation = 40, StartDate = now.AddDays(1) });
            genericMgr.Create(new RoutingDetail { Routing = "R2", Operation = 50, StartDate = now.AddDays(-10) });
            IRoutingMgr routingMgr = container.Resolve<IRoutingMgr>();

            // With a null date only 10 and 30 are expected: 20 ended yesterday, 40 starts
            // tomorrow, and 50 belongs to R2.
            Assert.Equal(new[] { 10, 30 }, routingMgr.GetRoutingDetails("R1", null).Select(d => d.Operation).OrderBy(o => o));
            // Two days back, step 20 has not yet ended, so it joins.
            Assert.Equal(new[] { 10, 20, 30 }, routingMgr.GetRoutingDetails("R1", now.AddDays(-2)).Select(d => d.Operation).OrderBy(o => o));
        }
    }
}
