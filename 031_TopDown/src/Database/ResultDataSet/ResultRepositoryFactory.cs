/*
 * Builds NHibernate session factories for a result database and hands out repositories over them.
 * GetBaseConfiguration supplies the shared mappings. A derived factory adds its own mappings,
 * hooks BuildSchema in and calls BuildSessionFactory, which ties the configuration captured by
 * that hook to the factory it built. The derived factory then either stamps a new database through
 * InitializeNewDatabase or checks an existing one through ValidateRepositoryVersion, which
 * upgrades the schema and data when the database is older.
 */
using System;
using System.Runtime.CompilerServices;
using FluentNHibernate.Cfg;
using FluentNHibernate.Mapping;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using TopDown.Database.ProteoformMapping;
using TopDown.Interfaces;

namespace TopDown.Database.ResultDataSet
{
    public class ResultRepositoryFactory: IResultRepositoryFactory
    {
        /// <summary>
        /// Schema version written into new databases and compared with stored ones; raising it
        /// sends older databases through the upgrade path.
        /// </summary>
        private static readonly Version Version = new Version(1, 0, 7);
        protected readonly ISessionFactory SessionFactory;

        protected ResultRepositoryFactory(ISessionFactory sessionFactory)
        {
            SessionFactory = sessionFactory;
        }

        /// <summary>
        /// Serializes builds so that the static _config captured during one build is the one
        /// recorded for that build's factory.
        /// </summary>
        private static readonly object Padlock = new object();

        public static ISessionFactory BuildSessionFactory(FluentConfiguration configuration)
        {
            lock (Padlock)
            {
                // Building runs the ExposeConfiguration callbacks, BuildSchema among them, and
                // these set _config before the next lines read it.
                var factory = configuration.BuildSessionFactory();
                if (_config != null)
                {
                    Configs.Add(factory, _config);
                }
                return factory;
            }
        }

        /// <summary>
        /// Holds the last configuration seen by BuildSchema, and is the fallback when a factory has
        /// no entry in Configs.
        /// </summary>
        private static Configuration _config;

        /// <summary>
        /// The NHibernate configuration each session factory was built from.
        /// </summary>
        private static readonly ConditionalWeakTable<ISessionFactory, Configuration> Configs =
            new ConditionalWeakTable<ISessionFactory, Configuration>();

        /// <summary>
        /// Keeps the NHibernate configuration being built, so BuildSessionFactory can record it
        /// for the factory it builds and a later SchemaUpdate runs against the same mappings.
        /// </summary>
        protected static void BuildSchema(Configuration cfg)
        {
            _config = cfg;
        }

        protected static FluentConfiguration GetBaseConfiguration()
        {
            return Fluently.Configure()
                .Mappings(
                    m => NHibernateUtility.AddFromAssemblyOf<ResultRepositoryFactory>(m.FluentMappings,
                    t => t.Namespace != null && (t.Namespace == "TopDown.Database.ResultDataSet"
                        || t.Namespace == "TopDown.Database.ProteoformMapping")))
                .Mappings(m => m.FluentMappings.Add<ProteinEntryNhMap>())
                .Mappings(m => m.FluentMappings.Add<ProteinDatabaseCrossReferenceNhMap>())
                .Mappings(m => m.FluentMappings.Add<IsoformFeatureNhMap>())
                .Mappings(m => m.FluentMappings.Add<BiologicalProteoformNhMap>())
                .Mappings(m => m.FluentMappings.Add<BiologicalProteoformFeatureNhMap>())
                .ExposeConfiguration(cfg => cfg.SetProperty("adonet.batch_size", "20"))
                .ExposeConfiguration(c => c.SetProperty("command_timeout", "600"));
        }

        private const string VersionKey = "version";
        private const string ProjectNameKey = "projectName";
        /// <summary>
        /// A newer stored version throws, an equal one does nothing and an older one is upgraded. A
        /// missing, empty or unreadable version counts as 0.0.9, so a database without metadata is
        /// upgraded from 0.0.9 to 1.0.7.
        /// </summary>
        protected void ValidateRepositoryVersion(Action<string> messageHandler)
        {
            using (var repository = GetResultRepository())
            {
                string currentVersion;
                try
                {
                    currentVersion = repository.GetMetadata(VersionKey);

                    if (string.IsNullOrEmpty(currentVersion))
                    {
                        currentVersion = "0.0.9";
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Can't read metadata: {0}", e);
                    currentVersion = "0.0.9";
                }

                // System.Version throws on a string it cannot parse, so a malformed stored value
                // stops the open here.
                var version = new Version(currentVersion);
                if (version > Version)
                {
                    throw new Exception("Can't open database.  It was created with a newer version of TopDown.Database.");
                }

                if (version < Version)
                {
                    if (messageHandler != null)
                    {
                        messageHandler(string.Format("Upgrading to version {0}", Version));
                    }

                    // The pre-schema step sees the old schema, SchemaUpdate adds what the mappings
                    // need, and Update migrates data before the new version is saved.
                    var updater = new NHibernateReportUpdater(SessionFactory);
                    updater.BeforeSchemaUpdate(version);
                    
                    // Uses the configuration captured by the BuildSchema hook while this session
                    // factory was built.
                    Configuration config;
                    if (!Configs.TryGetValue(SessionFactory, out config))
                    {
                        config = _config;
                    }
                    // Prints the DDL to the console and applies it to the database.
                    new SchemaUpdate(config).Execute(true, true);

                    updater.Update(version, Version);

                    // The repository was opened without an automatic transaction, so the version
                    // write needs its own.
                    repository.CreateTransaction();
                    repository.SaveMetadata(VersionKey, Version.ToString());
                    repository.Commit();
                }
            }
        }

        /// <summary>
        /// Runs once on a freshly created database; the auto-created transaction covers both
        /// metadata rows and the LoadEnum call until the single Commit.
        /// </summary>
        protected void InitializeNewDatabase(string name)
        {
            using (var repository = GetResultRepository(true))
            {
                repository.SaveMetadata(VersionKey, Version.ToString());
                repository.SaveMetadata(ProjectNameKey, name);
                repository.LoadEnum<MassType>();
                repository.Commit();
            }
        }

        public ICoreInformationRepository GetCoreInformationRepository(bool autoCreateTransaction = true)
        {
            return new NHibernateResultRepository(SessionFactory, autoCreateTransaction);
        }

        public IExtendedInformationProvider GetCoreInformationProvider()
        {
            return new NHibernateResultRepository(SessionFactory);
        }

        public IResultRepository GetResultRepository(bool autoCreateTransaction = false)
        {
            return new NHibernateResultRepository(SessionFactory, autoCreateTransaction);
        }
    }
}
