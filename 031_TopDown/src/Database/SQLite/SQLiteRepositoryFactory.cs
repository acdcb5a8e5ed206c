/*
 * Builds SQLite-backed repository factories on the shared base configuration, adding the two
 * SQLite-specific maps. Create exports a fresh schema, records the version and project name, and
 * switches the file to WAL journaling. Open builds the same configuration against an existing file
 * and checks or upgrades its schema version.
 */
using System;
using FluentNHibernate.Cfg;
using NHibernate;
using NHibernate.Tool.hbm2ddl;
using TopDown.Database.ProteoformMapping.SQLite;
using TopDown.Interfaces;

namespace TopDown.Database.SQLite
{
    public class SQLiteRepositoryFactory : RepositoryFactory
    {
        public static IRepositoryFactory Create(string name, string dbPath)
        {
            return CreateSQLite(name, GetSQLiteBaseConfiguration(dbPath));
        }

        public static IRepositoryFactory Open(string dbPath)
        {
            // A path starting with two backslashes gets two more prepended, so \\server\share\x.db
            // is passed on as \\\\server\share\x.db.
            return OpenFromConfiguration(GetSQLiteBaseConfiguration(dbPath.StartsWith(@"\\") ? @"\\" + dbPath : dbPath));
        }

        private static IRepositoryFactory CreateSQLite(string name, FluentConfiguration configuration)
        {
            // SchemaExport.Create(false, true) runs while the session factory is built and creates
            // the schema in the file without printing the script. InitializeNewDatabase then
            // writes the initial rows.
            var repostiory =
                CreateFromConfiguration(
                    configuration.ExposeConfiguration(cfg => new SchemaExport(cfg).Create(false, true)), name);

            using (var session = repostiory.SessionFactory.OpenStatelessSession())
            {
                SetSQLiteJournalMode(session);
            }

            return repostiory;
        }

        private static void SetSQLiteJournalMode(IStatelessSession session)
        {
            // WAL mode is stored in the database file, so setting it once at creation holds for
            // later connections.
            session.CreateSQLQuery("PRAGMA journal_mode=WAL").ExecuteUpdate();
        }

        private static FluentConfiguration GetSQLiteBaseConfiguration(string dbPath)
        {
            return GetSQLiteBaseConfigurationAux().Database(NHibernateUtility.GetPersistenceConfigurerForFile(dbPath));
        }


        private static FluentConfiguration GetSQLiteBaseConfigurationAux()
        {
            return GetBaseConfiguration()
                .Mappings(m => m.FluentMappings.Add<ProteinIsoformSQLiteNhMap>())
                .Mappings(m => m.FluentMappings.Add<ProteoformSQLiteNhMap>())
                .ExposeConfiguration(BuildSchema);
        }

        private static SQLiteRepositoryFactory CreateFromConfiguration(
            FluentConfiguration configuration, string name)
        {
            var factory = new SQLiteRepositoryFactory(BuildSessionFactory(configuration));
            factory.InitializeNewDatabase(name);
            return factory;
        }

        private static RepositoryFactory OpenFromConfiguration(FluentConfiguration configuration)
        {
            var factory = new SQLiteRepositoryFactory(BuildSessionFactory(configuration));
            factory.ValidateRepositoryVersion();
            return factory;
        }

        private SQLiteRepositoryFactory(ISessionFactory sessionFactory) : base(sessionFactory)
        {
        }

        public void AnalyzeDatabase()
        {
            using (var session = SessionFactory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                session.CreateSQLQuery("analyze;").ExecuteUpdate();
                transaction.Commit();
            }
        }
    }
}
