/*
 * Sets up NHibernate for PostgreSQL and rebuilds the database. BuildConfiguration takes the
 * connection string from DALDEZO_DB when set, uses LazySessionContext for current sessions and
 * compiles the code mappings of Mappings.Build. Create needs the configuration and the factory
 * built from it. It drops everything, exports the mapped tables, then runs each embedded .sql
 * resource in turn.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using Npgsql;

namespace com.Daldezo.Persistence
{
    /// <summary>
    /// Builds the NHibernate configuration from DALDEZO_DB and makes the whole schema: the tables
    /// of the mappings, then the views and functions of the embedded Sql/*.sql files.
    /// </summary>
    public class DatabaseSchema
    {
        public const string DefaultConnectionString = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=daldezo";

        private readonly Configuration configuration;
        private readonly ISessionFactory sessionFactory;

        public DatabaseSchema(Configuration configuration, ISessionFactory sessionFactory)
        {
            this.configuration = configuration;
            this.sessionFactory = sessionFactory;
        }

        public static string ConnectionString
        {
            get { return System.Environment.GetEnvironmentVariable("DALDEZO_DB") ?? DefaultConnectionString; }
        }

        public static Configuration BuildConfiguration()
        {
            var cfg = new Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<NHibernate.Dialect.PostgreSQL83Dialect>();
                db.Driver<NHibernate.Driver.NpgsqlDriver>();
                db.ConnectionString = ConnectionString;
            });
            cfg.CurrentSessionContext<LazySessionContext>();
            cfg.AddMapping(Mappings.Build());
            return cfg;
        }

        /// <summary>
        /// Empties the database and makes the schema anew.
        /// </summary>
        public void Create()
        {
            // Clears the current session, so entities it still holds don't outlive the dropped
            // tables.
            sessionFactory.GetCurrentSession().Clear();
            // Drops the public schema with everything in it, and the export below can then make
            // each table without meeting an old one.
            Execute("drop schema public cascade; create schema public;");
            // The first false keeps the script from being printed. The true runs it against the
            // database.
            new SchemaExport(configuration).Create(false, true);
            Assembly assembly = typeof(DatabaseSchema).Assembly;
            // Resources run in ordinal order of their names, so a script that uses a view or
            // function made by another must sort after it.
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".sql")).OrderBy(n => n))
            {
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                {
                    Execute(reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Uses a connection of its own outside any NHibernate session or transaction, so each
        /// script commits on its own.
        /// </summary>
        private static void Execute(string sql)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
