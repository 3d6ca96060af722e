// Stand-in for Castle.Services.Transaction, which no registry here serves: the attributes that the
// managers carry and the interceptor that the container puts on every manager. A method marked
// [Transaction] runs in one database transaction of the current NHibernate session: commit on
// return, rollback on an exception; a call made while a transaction is open joins it. When the
// outermost intercepted call ends, the session is cleared, so the next call starts from the database.
using System;
using System.Reflection;
using Castle.DynamicProxy;
using NHibernate;

namespace Castle.Services.Transaction
{
    public enum TransactionMode
    {
        Requires
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TransactionalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; private set; }
    }

    public class TransactionInterceptor : Castle.DynamicProxy.IInterceptor
    {
        [ThreadStatic]
        private static int depth;

        private readonly ISessionFactory sessionFactory;

        public TransactionInterceptor(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        public void Intercept(IInvocation invocation)
        {
            depth++;
            try
            {
                InterceptCall(invocation);
            }
            finally
            {
                if (--depth == 0) sessionFactory.GetCurrentSession().Clear();
            }
        }

        private void InterceptCall(IInvocation invocation)
        {
            MethodInfo method = invocation.MethodInvocationTarget ?? invocation.Method;
            if (method.GetCustomAttribute<TransactionAttribute>() == null)
            {
                invocation.Proceed();
                return;
            }
            ISession session = sessionFactory.GetCurrentSession();
            ITransaction current = session.GetCurrentTransaction();
            if (current != null && current.IsActive)
            {
                invocation.Proceed();
                return;
            }
            using (ITransaction transaction = session.BeginTransaction())
            {
                try
                {
                    invocation.Proceed();
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    session.Clear();
                    throw;
                }
            }
        }
    }
}
