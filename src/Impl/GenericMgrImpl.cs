using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// IGenericMgr and IQueryMgr over the current NHibernate session. Outside a transaction each
    /// write is flushed at once.
    /// </summary>
    public class GenericMgrImpl : BaseMgr, IGenericMgr
    {
        private readonly ISessionFactory sessionFactory;

        public GenericMgrImpl(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        private ISession Session
        {
            get { return sessionFactory.GetCurrentSession(); }
        }

        private void FlushOutsideTransaction()
        {
            ITransaction transaction = Session.GetCurrentTransaction();
            if (transaction == null || !transaction.IsActive)
            {
                Session.Flush();
            }
        }

        public IList<T> FindAll<T>(DetachedCriteria criteria)
        {
            return criteria.GetExecutableCriteria(Session).List<T>();
        }

        public void Create(object instance)
        {
            Session.Save(instance);
            FlushOutsideTransaction();
        }
    }
}
