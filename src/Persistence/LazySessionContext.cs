/*
 * Gives NHibernate its current session: per thread and per session factory, opened on first
 * request and opened again once closed. The sessions are never closed or unbound here.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Context;
using NHibernate.Engine;

namespace com.Daldezo.Persistence
{
    /// <summary>
    /// One session per thread and session factory, opened the first time it is asked for.
    /// </summary>
    public class LazySessionContext : ICurrentSessionContext
    {
        [ThreadStatic]
        private static Dictionary<ISessionFactory, ISession> sessions;

        private readonly ISessionFactoryImplementor factory;

        public LazySessionContext(ISessionFactoryImplementor factory)
        {
            this.factory = factory;
        }

        public ISession CurrentSession()
        {
            // A ThreadStatic field starts null on every thread, so each thread makes its own
            // dictionary here.
            if (sessions == null) sessions = new Dictionary<ISessionFactory, ISession>();
            ISession session;
            if (!sessions.TryGetValue(factory, out session) || !session.IsOpen)
            {
                session = factory.OpenSession();
                sessions[factory] = session;
            }
            return session;
        }
    }
}
