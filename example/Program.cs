using System;
using Castle.Windsor;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Persistence;
using com.Daldezo.Service;

namespace com.Daldezo.Example
{
    /// <summary>
    /// Builds the container, makes the schema on the database of DALDEZO_DB (all its data is
    /// dropped), seeds a little master data, sets a user and runs a few jobs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            IWindsorContainer container = new WindsorContainer().Install(new ServiceInstaller());
            container.Resolve<DatabaseSchema>().Create();
            SecurityContextHolder.Set(new User { Id = 1, FullName = "Example" });
            IGenericMgr genericMgr = container.Resolve<IGenericMgr>();

            genericMgr.Create(new RoutingDetail { Routing = "RT01", Operation = 10, OpReference = "Cut", StartDate = DateTime.Today.AddDays(-30) });
            genericMgr.Create(new RoutingDetail { Routing = "RT01", Operation = 20, OpReference = "Weld", StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(-1) });
            genericMgr.Create(new RoutingDetail { Routing = "RT01", Operation = 30, OpReference = "Paint", StartDate = DateTime.Today.AddDays(-30) });
            foreach (RoutingDetail detail in container.Resolve<IRoutingMgr>().GetRoutingDetails("RT01", null))
            {
                Console.WriteLine("Routing {0}: operation {1} {2}", detail.Routing, detail.Operation, detail.OpReference);
            }
        }
    }
}
