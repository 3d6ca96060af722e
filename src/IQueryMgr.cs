using System.Collections.Generic;
using NHibernate.Criterion;

namespace com.Daldezo.Service
{
    public interface IQueryMgr
    {
        IList<T> FindAll<T>(DetachedCriteria criteria);
    }
}
