/*
 * Holds one NHibernate session factory and hands out repositories built on it, along with the
 * shared mappings and schema version handling. Subclasses take GetBaseConfiguration, register
 * BuildSchema through ExposeConfiguration and call BuildSessionFactory, which pairs the new
 * factory with the Configuration that BuildSchema captured. They then call InitializeNewDatabase
 * for a new store or ValidateRepositoryVersion for an existing one.
 */
using System;
using System.Runtime.CompilerServices;
using FluentNHibernate.Cfg;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using TopDown.Database.ProteoformMapping;
using TopDown.Interfaces;
using DataFileStatus = TopDown.InstrumentData.DataFileStatus;

namespace TopDown.Database
{
    public class RepositoryFactory : IRepositoryFactory
    {
        protected readonly ISessionFactory SessionFactory;

        /// <summary>
        /// Current schema version, written to new databases and compared against the stored value
        /// when one is opened.
        /// </summary>
        private static readonly System.Version Version = new System.Version(4, 6, 3);
        /// <summary>
        /// Static and set by BuildSchema while a session factory is built. SchemaUpdate uses
        /// the configuration recorded for its session factory.
        /// </summary>
        private static Configuration _config;
        /// <summary>
        /// Keyed weakly by session factory, so an entry lasts only as long as its factory.
        /// </summary>
        private static readonly ConditionalWeakTable<ISessionFactory, Configuration> Configs = new ConditionalWeakTable<ISessionFactory, Configuration>();
        private static readonly object Padlock = new object();
        private const string VersionKey = "version";
        private const string ProjectNameKey = "projectName";


        protected RepositoryFactory(ISessionFactory sessionFactory)
        {
            SessionFactory = sessionFactory;
        }

        /// <summary>
        /// The lock covers the whole build because BuildSchema sets the static _config during it.
        /// Without the lock, a parallel build could replace _config before this factory's entry is
        /// added.
        /// </summary>
        public static ISessionFactory BuildSessionFactory(FluentConfiguration configuration)
        {
            lock (Padlock)
            {
                var factory = configuration.BuildSessionFactory();
                if (_config != null) Configs.Add(factory, _config);
                return factory;
            }
        }

        protected static void BuildSchema(Configuration cfg)
        {
            _config = cfg;
        }

        /// <summary>
        /// Mappings come from two listed namespaces in the assembly of
        /// NHibernateCandidateWarehouseRepository, plus six explicit maps. ADO.NET batches are 20
        /// statements and the command timeout is 600.
        /// </summary>
        protected static FluentConfiguration GetBaseConfiguration()
        {
            return Fluently.Configure()
                
                .Mappings(m => m.FluentMappings
                .AddFromAssemblyOf<NHibernateCandidateWarehouseRepository>(t => t.Namespace !=null && (t.Namespace == "TopDown.Database.ProteomicsDataSet" || t.Namespace == "TopDown.Database.ProteoformMapping")))
                .Mappings(m => m.FluentMappings.Add<ProteinEntryNhMap>())
                .Mappings(m => m.FluentMappings.Add<ProteinDatabaseCrossReferenceNhMap>())
                .Mappings(m => m.FluentMappings.Add<IsoformFeatureNhMap>())
                .Mappings(m => m.FluentMappings.Add<BiologicalProteoformNhMap>())
                .Mappings(m => m.FluentMappings.Add<BiologicalProteoformFeatureNhMap>())
                .Mappings(m => m.FluentMappings.Add<ResultDataSet.ModificationMap>())
                .ExposeConfiguration(cfg => cfg.SetProperty("adonet.batch_size", "20"))
                .ExposeConfiguration(c => c.SetProperty("command_timeout", "600"))
                .ExposeConfiguration(c => c.SetProperty("use_proxy_validator", "false"));
        }

        /// <summary>
        /// The repository has no automatic transaction, so the version write opens and commits its
        /// own. A missing or empty version counts as 3.2.0, and an unparsable one throws in the
        /// Version constructor.
        /// </summary>
        protected void ValidateRepositoryVersion()
        {
            using (var organization = GetOrganizationRepository(false))
            {
                string dbVersion;
                try
                {
                    dbVersion = organization.GetMetadata(VersionKey);
                    if (string.IsNullOrEmpty(dbVersion))
                    {
                        dbVersion = "3.2.0";
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("Can't read metadata: {0}", e);
                    throw;
                }
                
                // For example, a stored 4.5.0 is below 4.6.3 and is upgraded, 4.6.3 leaves
                // everything as is, and 5.0.0 is refused.
                var oldVersion = new System.Version(dbVersion);
                if (oldVersion > Version)
                {
                    throw new Exception("Can't open PDS.  It was created with a newer version of TopDown.Database.");
                }

                if (oldVersion < Version)
                {
                    // The pre-update hook sees the old schema, SchemaUpdate then alters the schema
                    // and prints its script, and the data update runs. Only then is the new
                    // version saved, so a failure partway keeps the old version and the upgrade
                    // repeats on the next open.
                    var updater = new NHibernateDatabaseUpdater(SessionFactory);
                    updater.BeforeSchemaUpdate(oldVersion);
                    Configuration config;
                    if (!Configs.TryGetValue(SessionFactory, out config)) config = _config;
                    new SchemaUpdate(config).Execute(true, true);
                    updater.Update(oldVersion, Version);
                    organization.CreateTransaction();
                    organization.SaveMetadata(VersionKey, Version.ToString());
                    organization.Commit();
                }
            }

        }

        /// <summary>
        /// Writes the current version and project name and calls LoadEnum for MassType and
        /// DataFileStatus inside the automatically created transaction, which is committed once at
        /// the end.
        /// </summary>
        protected void InitializeNewDatabase(string name)
        {
            using (var organization = GetOrganizationRepository(true))
            {
                organization.SaveMetadata(VersionKey, Version.ToString());
                organization.SaveMetadata(ProjectNameKey, name);
                organization.LoadEnum<MassType>();
                organization.LoadEnum<DataFileStatus>();
                organization.Commit();
            }
        }

        public ICoreInformationRepository GetCoreInformationRepository(bool autoCreateTransaction = true)
        {
            return new NHibernateOrganizationRepository(SessionFactory, autoCreateTransaction);
        }
        
        public IProteomicsDataSetRepository GetDataRepository(bool autoCreateTransaction = true)
        {
            return new NHibernateDataRepository(SessionFactory, autoCreateTransaction);
        }

        public IOrganizationRepository GetOrganizationRepository(bool autoCreateTransaction = true)
        {
            return new NHibernateOrganizationRepository(SessionFactory, autoCreateTransaction);
        }

        public IExtendedInformationProvider GetCoreInformationProvider()
        {
            return new NHibernateOrganizationRepository(SessionFactory, false);
        }
    }
}
