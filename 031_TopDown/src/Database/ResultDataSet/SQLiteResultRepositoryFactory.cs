/*
 * Creates or opens a SQLite result database at a path. Create builds a session factory whose
 * configuration also exports the schema, stamps the database through InitializeNewDatabase and
 * then switches it to write-ahead logging. Open builds the factory and lets
 * ValidateRepositoryVersion check the file and upgrade it. Both paths add the SQLite proteoform
 * maps to the base mappings and register BuildSchema, so that an upgrade can run SchemaUpdate
 * against them.
 */
using System;
using FluentNHibernate.Cfg;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using TopDown.Database.ProteoformMapping.SQLite;
using TopDown.Interfaces;
using IQuery = NHibernate.IQuery;

namespace TopDown.Database.ResultDataSet
{
    public class SQLiteResultRepositoryFactory: ResultRepositoryFactory
    {
        public static IResultRepositoryFactory Create(string name, string dbPath)
        {
            return CreateSQLite(name, GetSQLiteBaseConfiguration(dbPath));
        }

        public static IResultRepositoryFactory Open(string dbPath, Action<string> messageHandler = null)
        {
            // The caller (the viewer's MainViewModel.OpenDataSetProvider) already doubles the
            // prefix of a network-share path, so the path is handed on unchanged.
            return OpenFromConfiguration(GetSQLiteBaseConfiguration(dbPath), messageHandler);
        }
        
        private static IResultRepositoryFactory CreateSQLite(string name, FluentConfiguration configuration)
        {
            // SchemaExport runs while the session factory is built, after BuildSchema in callback
            // order, so the tables exist before InitializeNewDatabase writes metadata.
            var factory = CreateFromConfiguration(configuration
                .ExposeConfiguration(cfg => new SchemaExport(cfg).Create(false, true)), name);

            // Use write-ahead logging for the journal.
            using (var session = factory.SessionFactory.OpenStatelessSession())
            {
                SetSQLiteJournalMode(session);
            }

            return factory;
        }

        private static void SetSQLiteJournalMode(IStatelessSession session)
        {
            // SQLite stores WAL mode in the database file, so later connections use it too.
            session.CreateSQLQuery("PRAGMA journal_mode=WAL").ExecuteUpdate();
        }

        private static FluentConfiguration GetSQLiteBaseConfiguration(string dbPath)
        {
            return GetSQLiteBaseConfigurationAux()
                .Database(NHibernateUtility.GetPersistenceConfigurerForFile(dbPath));
        }

        private static FluentConfiguration GetSQLiteBaseConfigurationAux()
        {
            return GetBaseConfiguration()
                .Mappings(m => m.FluentMappings.Add<ProteinIsoformSQLiteNhMap>())
                .Mappings(m => m.FluentMappings.Add<ProteoformSQLiteNhMap>())
                .ExposeConfiguration(BuildSchema);
        }

        private static SQLiteResultRepositoryFactory CreateFromConfiguration(FluentConfiguration configuration, string name)
        {
            var repository = new SQLiteResultRepositoryFactory(BuildSessionFactory(configuration));
            repository.InitializeNewDatabase(name);
            return repository;
        }

        private static ResultRepositoryFactory OpenFromConfiguration(FluentConfiguration configuration, Action<string> messageHandler)
        {
            var repository = new SQLiteResultRepositoryFactory(BuildSessionFactory(configuration));
            repository.ValidateRepositoryVersion(messageHandler);
            return repository;
        }

        /// <summary>
        /// Private, so instances come only from Create or Open, which build the session factory
        /// first.
        /// </summary>
        private SQLiteResultRepositoryFactory(ISessionFactory sessionFactory): base(sessionFactory)
        { }

        #region Maintenance

        /// <summary>
        /// Performs end of process optimization to the current result set.
        /// </summary>
        public void AnalyzeDatabase()
        {
            using (var session = SessionFactory.OpenStatelessSession())
            using (var t = session.BeginTransaction())
            {
                // SQLite's ANALYZE gathers table and index statistics for its query planner.
                session.CreateSQLQuery("analyze;").ExecuteUpdate();
                t.Commit();
            }
        }

        #endregion
    }
}
