using Castle.Windsor;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Persistence;
using com.Daldezo.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.Daldezo.Service.Tests
{
    /// <summary>
    /// Each test starts on an empty schema, with the container that a caller builds and a user set.
    /// </summary>
    public abstract class TestBase
    {
        private static readonly object Sync = new object();
        private static IWindsorContainer shared;

        protected readonly IWindsorContainer container;
        protected readonly IGenericMgr genericMgr;

        protected TestBase()
        {
            lock (Sync)
            {
                if (shared == null) shared = new WindsorContainer().Install(new ServiceInstaller());
            }
            container = shared;
            container.Resolve<DatabaseSchema>().Create();
            genericMgr = container.Resolve<IGenericMgr>();
            SecurityContextHolder.Set(new User { Id = 1, FullName = "Tester" });
        }
    }
}
