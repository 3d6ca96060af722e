/*
 * Checks two AutoMapper maps the managers depend on: IpDetail onto a new IpDetail, keeping Id and
 * QualityType, and RoutingDetail onto OrderOperation, carrying the operation number and its
 * reference across.
 */
using System;
using AutoMapper;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.PRD;
using Xunit;

namespace com.Daldezo.Service.Tests
{
    public class AutoMapperInstallerTests : TestBase
    {
        [Fact]
        public void Install_ConfiguresTheMapsThatTheManagersUse()
        {
            var ipDetail = new IpDetail { Id = 7, QualityType = QualityType.Inspect };
            IpDetail copy = Mapper.Map<IpDetail, IpDetail>(ipDetail);
            // A different instance shows that the map builds a copy instead of handing back its
            // source.
            Assert.NotSame(ipDetail, copy);
            Assert.Equal(7, copy.Id);
            Assert.Equal(QualityType.Inspect, copy.QualityType);

            var routingDetail = new RoutingDetail { Routing = "R1", Operation = 20, OpReference = "Weld", StartDate = DateTime.Today };
            OrderOperation operation = Mapper.Map<RoutingDetail, OrderOperation>(routingDetail);
            Assert.Equal(20, operation.Operation);
            Assert.Equal("Weld", operation.OpReference);
        }
    }
}
