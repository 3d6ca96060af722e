/*
 * Registers the data layer and the managers in the container. The AutoMapper installer runs first.
 * One NHibernate Configuration and the session factory built from it go in as fixed instances.
 * Each class here whose name ends in MgrImpl is exposed under all its interfaces behind
 * TransactionInterceptor, which takes that session factory.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Services.Transaction;
using Castle.Windsor;
using com.Daldezo.Persistence;
using NHibernate;
using NHibernate.Cfg;

namespace com.Daldezo.Service
{
    /// <summary>
    /// The library's start: persistence from DALDEZO_DB, and every manager under its interfaces
    /// with the transaction interceptor, and the AutoMapper rules.
    /// </summary>
    public class ServiceInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Install(new AutoMapperInstaller());
            // The factory is built once, here during Install, so a faulty configuration fails the
            // install rather than the first manager call.
            Configuration configuration = DatabaseSchema.BuildConfiguration();
            container.Register(
                Component.For<Configuration>().Instance(configuration),
                Component.For<ISessionFactory>().Instance(configuration.BuildSessionFactory()),
                Component.For<DatabaseSchema>(),
                Component.For<TransactionInterceptor>(),
                Component.For<ISqlDao>().ImplementedBy<SqlDao>(),
                Classes.FromAssemblyContaining<ServiceInstaller>()
                    .Where(type => type.Name.EndsWith("MgrImpl"))
                    .WithServiceAllInterfaces()
                    .Configure(component => component.Interceptors<TransactionInterceptor>()));
        }
    }
}
