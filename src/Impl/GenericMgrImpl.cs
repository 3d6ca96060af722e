/*
 * Every call fetches the current session from the factory again instead of holding one. HQL, named
 * and native queries bind positional parameters through one helper that uses explicit types where
 * they are given. Named and native queries flush pending changes first, so their SQL sees
 * unflushed writes. Update evicts any other loaded instance of the same row before it attaches the
 * given one.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using com.Daldezo.Persistence;
using com.Daldezo.Stubs;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Engine;
using NHibernate.Persister.Entity;
using NHibernate.Type;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// IGenericMgr and IQueryMgr over the current NHibernate session. Outside a transaction each
    /// write is flushed at once. Native SQL runs through the T-SQL rewrite of stubs/; stored
    /// procedures run through ISqlDao.
    /// </summary>
    public class GenericMgrImpl : BaseMgr, IGenericMgr
    {
        /// <summary>
        /// Source of the session on each access; no session is cached in this class.
        /// </summary>
        private readonly ISessionFactory sessionFactory;
        private readonly ISqlDao sqlDao;

        public GenericMgrImpl(ISessionFactory sessionFactory, ISqlDao sqlDao)
        {
            this.sessionFactory = sessionFactory;
            this.sqlDao = sqlDao;
        }

        /// <summary>
        /// GetCurrentSession needs a session bound in the factory's current-session context and
        /// throws when none is bound.
        /// </summary>
        private ISession Session
        {
            get { return sessionFactory.GetCurrentSession(); }
        }

        /// <summary>
        /// While a transaction is active, flushing is left to that transaction.
        /// </summary>
        private void FlushOutsideTransaction()
        {
            ITransaction transaction = Session.GetCurrentTransaction();
            if (transaction == null || !transaction.IsActive)
            {
                Session.Flush();
            }
        }

        /// <summary>
        /// Positions start at 0 and follow the order of values. A non-null entry in types wins over
        /// guessing; for example, values {5, "A"} with types {null} guesses both types. When values
        /// is null, nothing is bound.
        /// </summary>
        private static IQuery SetParameters(IQuery query, object[] values, IType[] types = null)
        {
            for (int i = 0; values != null && i < values.Length; i++)
            {
                if (types != null && i < types.Length && types[i] != null)
                {
                    query.SetParameter(i, values[i], types[i]);
                }
                else if (values[i] == null)
                {
                    // A null value has no type to guess: it binds as a string, equal to nothing.
                    query.SetParameter(i, null, NHibernateUtil.String);
                }
                else
                {
                    query.SetParameter(i, values[i]);
                }
            }
            return query;
        }

        public IList<T> FindAll<T>(DetachedCriteria criteria)
        {
            return criteria.GetExecutableCriteria(Session).List<T>();
        }

        public IList<T> FindAll<T>()
        {
            return Session.CreateCriteria(typeof(T)).List<T>();
        }

        /// <summary>
        /// Wrapping the single value means a null argument becomes one null parameter rather than a
        /// null array.
        /// </summary>
        public IList<T> FindAll<T>(string hql, object value)
        {
            return FindAll<T>(hql, new object[] { value });
        }

        public IList<T> FindAll<T>(string hql, params object[] values)
        {
            return FindAll<T>(hql, values, (IType[])null);
        }

        public IList<T> FindAll<T>(string hql, object[] values, IType[] types)
        {
            return SetParameters(Session.CreateQuery(hql), values, types).List<T>();
        }

        public IList<T> FindAll<T>(string hql, int firstRow, int maxRows)
        {
            // Passing null values binds no parameters, leaving only the paging.
            return FindAll<T>(hql, null, firstRow, maxRows);
        }

        public IList<T> FindAll<T>(string hql, object[] values, int firstRow, int maxRows)
        {
            // firstRow is a zero-based offset: with 20 rows per page, the third page has firstRow
            // 40 and maxRows 20.
            return SetParameters(Session.CreateQuery(hql), values).SetFirstResult(firstRow).SetMaxResults(maxRows).List<T>();
        }

        /// <summary>
        /// Leading values bind before the in-list. For example, "... IsClose = ? and HuId in (?"
        /// with otherValues {false} and inValues {"A","B","C"} gives leading 1 and 4 values in all.
        /// It appends ",?,?" and ")", and binds false, "A", "B", "C".
        /// </summary>
        public IList<T> FindAllIn<T>(string hql, IEnumerable<object> inValues, IEnumerable<object> otherValues = null)
        {
            List<object> values = (otherValues ?? Enumerable.Empty<object>()).ToList();
            int leading = values.Count;
            values.AddRange(inValues);
            // With no in-values, no query runs and an empty list is returned, since the single '?'
            // of the in-list would have nothing to bind.
            if (values.Count == leading)
            {
                return new List<T>();
            }
            hql += string.Concat(Enumerable.Repeat(",?", values.Count - leading - 1)) + ")";
            return FindAll<T>(hql, values.ToArray());
        }

        /// <summary>
        /// Session.Get returns null when no row has the id.
        /// </summary>
        public T FindById<T>(object id)
        {
            return Session.Get<T>(id);
        }

        public IList<T> FindAllWithNamedQuery<T>(string queryName, object[] values)
        {
            return FindAllWithNamedQuery<T>(queryName, values, null);
        }

        public IList<T> FindAllWithNamedQuery<T>(string queryName, object[] values, IType[] types)
        {
            // Flushing first lets the named query see changes still pending in the session.
            Session.Flush();
            return SetParameters(Session.GetNamedQuery(queryName), values, types).List<T>();
        }

        public IList<T> FindAllWithNativeSql<T>(string sql, params object[] values)
        {
            // Native SQL bypasses the session's pending state, so the session is flushed before
            // the query runs.
            Session.Flush();
            return SetParameters(Session.CreateSQLQuery(TSqlRewriter.Rewrite(sql)), values).List<T>();
        }

        public IList<T> FindEntityWithNativeSql<T>(string sql, object[] values)
        {
            Session.Flush();
            // AddEntity maps each returned row onto an instance of T.
            return SetParameters(Session.CreateSQLQuery(TSqlRewriter.Rewrite(sql)).AddEntity(typeof(T)), values).List<T>();
        }

        public void Create(object instance)
        {
            Session.Save(instance);
            FlushOutsideTransaction();
        }

        public void Update(object instance)
        {
            // An object handed in from outside replaces the copy of the same row that the job loaded.
            ISessionImplementor session = Session.GetSessionImplementation();
            IEntityPersister persister = session.GetEntityPersister(null, instance);
            object loaded = session.PersistenceContext.GetEntity(session.GenerateEntityKey(persister.GetIdentifier(instance), persister));
            // If the session already holds a different instance with the same key, Session.Update
            // would throw NonUniqueObjectException, so that copy is evicted first; changes made to
            // it are no longer tracked.
            if (loaded != null && loaded != instance) Session.Evict(loaded);
            Session.Update(instance);
            FlushOutsideTransaction();
        }

        public void Delete(object instance)
        {
            Session.Delete(instance);
            FlushOutsideTransaction();
        }

        /// <summary>
        /// All deletes are queued and then flushed once, if at all.
        /// </summary>
        public void Delete<T>(IList<T> instances)
        {
            foreach (T instance in instances)
            {
                Session.Delete(instance);
            }
            FlushOutsideTransaction();
        }

        /// <summary>
        /// Saves every instance and then flushes once outside a transaction; BulkInsert takes this
        /// same path.
        /// </summary>
        public void BatchInsert<T>(IList<T> instances)
        {
            foreach (T instance in instances)
            {
                Session.Save(instance);
            }
            FlushOutsideTransaction();
        }

        public void BulkInsert<T>(IList<T> instances)
        {
            BatchInsert(instances);
        }

        public void FlushSession()
        {
            // Unlike the writes, this flushes even inside an active transaction.
            Session.Flush();
        }

        public void ExecuteStoredProcedure(string procedureName, SqlParameter[] parameters)
        {
            sqlDao.GetDatasetByStoredProcedure(procedureName, parameters);
        }
    }
}
