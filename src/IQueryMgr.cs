using System.Collections.Generic;
using NHibernate.Criterion;
using NHibernate.Type;

namespace com.Daldezo.Service
{
    /// <summary>
    /// Queries of the current session. HQL and native SQL take positional '?' parameters.
    /// </summary>
    public interface IQueryMgr
    {
        IList<T> FindAll<T>(DetachedCriteria criteria);

        IList<T> FindAll<T>();

        IList<T> FindAll<T>(string hql, object value);

        IList<T> FindAll<T>(string hql, params object[] values);

        IList<T> FindAll<T>(string hql, object[] values, IType[] types);

        IList<T> FindAll<T>(string hql, int firstRow, int maxRows);

        IList<T> FindAll<T>(string hql, object[] values, int firstRow, int maxRows);

        /// <summary>
        /// The HQL ends with "in (?"; a '?' is added for each further value of inValues and the
        /// list is closed. The values of otherValues bind first.
        /// </summary>
        IList<T> FindAllIn<T>(string hql, IEnumerable<object> inValues, IEnumerable<object> otherValues = null);

        T FindById<T>(object id);

        IList<T> FindAllWithNamedQuery<T>(string queryName, object[] values);

        IList<T> FindAllWithNamedQuery<T>(string queryName, object[] values, IType[] types);

        /// <summary>
        /// Rows of native SQL: a scalar for one column, else object[].
        /// </summary>
        IList<T> FindAllWithNativeSql<T>(string sql, params object[] values);

        IList<T> FindEntityWithNativeSql<T>(string sql, object[] values);
    }
}
