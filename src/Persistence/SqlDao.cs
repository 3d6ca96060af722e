/*
 * Runs a database function through the connection of the current NHibernate session, inside its
 * transaction when one is active. SqlParameter objects are turned into positional @p parameters.
 * The rows are loaded into a DataTable, which is either wrapped in a DataSet or read back through
 * a DataReader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using NHibernate;

namespace com.Daldezo.Persistence
{
    public class SqlDao : ISqlDao
    {
        private readonly ISessionFactory sessionFactory;

        public SqlDao(ISessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }

        public DataSet GetDatasetByStoredProcedure(string spName, SqlParameter[] parms)
        {
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(Execute(spName, parms));
            return dataSet;
        }

        /// <summary>
        /// The rows are read at once, so the reader holds no connection.
        /// </summary>
        public IDataReader GetDataReaderByStoredProcedure(string spName, SqlParameter[] parms)
        {
            return Execute(spName, parms).CreateDataReader();
        }

        private DataTable Execute(string spName, SqlParameter[] parms)
        {
            ISession session = sessionFactory.GetCurrentSession();
            // Flushes first, so the function sees the changes the session has not written yet.
            session.Flush();
            // Null entries are dropped and the rest move up. For example, [a, null, c] binds a to
            // @p0 and c to @p1.
            List<SqlParameter> parameters = parms.Where(p => p != null).ToList();
            using (DbCommand command = session.Connection.CreateCommand())
            {
                // The command must join the session's active transaction, or it would run outside
                // it and miss its uncommitted writes.
                ITransaction transaction = session.GetCurrentTransaction();
                if (transaction != null && transaction.IsActive)
                {
                    transaction.Enlist(command);
                }
                // For spName F and two parameters, this gives "select * from F(@p0, @p1)". With no
                // parameters it is "select * from F()". spName goes into the text as given.
                command.CommandText = "select * from " + spName + "(" + string.Join(", ", parameters.Select((p, i) => "@p" + i)) + ")";
                for (int i = 0; i < parameters.Count; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "p" + i;
                    // SQL Server's datetime has no time zone: a PostgreSQL timestamp, which Npgsql calls DateTime2.
                    parameter.DbType = parameters[i].DbType == DbType.DateTime ? DbType.DateTime2 : parameters[i].DbType;
                    object value = parameters[i].Value;
                    // An enum goes as its number, as SQL Server takes it.
                    parameter.Value = value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                // Loads every row before the reader is disposed, so the table stays usable after
                // the command is gone.
                DataTable table = new DataTable();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }
    }
}
