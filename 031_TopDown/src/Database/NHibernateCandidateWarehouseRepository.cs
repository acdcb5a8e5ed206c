/*
 * Stores protein entries, with their cross-references, isoforms, isoform features and candidate
 * isoform sequences, in SQLite or MySQL through NHibernate, and reads them back as domain objects.
 * Static factories build a session factory from a shared fluent configuration and hand it to the
 * private constructor. The Create factories drop and recreate the schema before returning a
 * loader, while the OpenRepository overloads keep the existing tables. Each load call writes
 * through a stateless session in one transaction. Reads map stored rows back to entries, and
 * GetProteinEntries streams them in ranges of Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Linq;
using NHibernate.Tool.hbm2ddl;
using TopDown.Database.CandidateWarehouse;
using TopDown.Database.ProteoformMapping;
using TopDown.Database.ProteoformMapping.MySql;
using TopDown.Database.ProteoformMapping.SQLite;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDown.Proteomics;

namespace TopDown.Database
{
    public class NHibernateCandidateWarehouseRepository: NHibernateRepositoryBase, ICandidateWarehouseLoader, IEntryProvider
    {
        private readonly ISessionFactory _sessionFactory;
        /// <summary>
        /// Static, so every OpenRepository call overwrites it for all instances; the last
        /// configuration built wins.
        /// </summary>
        private static Configuration _config;

        /// <summary>
        /// Private, so instances come only from the static factories, each with its own session
        /// factory.
        /// </summary>
        private NHibernateCandidateWarehouseRepository(ISessionFactory sessionFactory) : base(sessionFactory, true)
        {
            _sessionFactory = sessionFactory;
        }

        /// <summary>
        /// Passed to ExposeConfiguration by both OpenRepository overloads; it only records the
        /// configuration and creates no tables, so the database must already hold the schema.
        /// </summary>
        protected static void BuildSchema(Configuration cfg)
        {
            _config = cfg;
        }

        public event EventHandler<InvalidEntryArgs> InvalidEntry;

        /// <summary>
        /// Uses the SQLite isoform mapping with candidates on the given file; because the schema
        /// export runs during BuildSessionFactory, any existing data in the mapped tables is lost.
        /// </summary>
        public static ICandidateWarehouseLoader CreateSQLite(string dbPath)
        {
            var sessionFactory = BuildSessionFactory(GetBaseConfiguration()
                .Database(NHibernateUtility.GetSQLiteConfiguration()
                    .UsingFile(dbPath))
                .Mappings(m => { m.FluentMappings.Add<ProteinIsoformSQLiteNhWithCandidatesMap>(); })
                .ExposeConfiguration(cfg =>
                {
                    var schemaExport = new SchemaExport(cfg);
                    // The first argument keeps the DDL script off standard output; the second
                    // executes the drop and create against the database.
                    schemaExport.Create(false, true);
                }));

            return new NHibernateCandidateWarehouseRepository(sessionFactory);
        }

        /// <summary>
        /// Gets the MySQL isoform mapping and dialect from GetMySqlBaseConfiguration, then exports
        /// the schema the same way as CreateSQLite, replacing existing tables.
        /// </summary>
        public static ICandidateWarehouseLoader CreateMySql(string userName, string password, string databaseName, string dbServer = "localhost")
        {

            var sessionFactory = BuildSessionFactory(GetMySqlBaseConfiguration()
                .Database(MySQLConfiguration.Standard
                    .ConnectionString(cs => cs.Server(dbServer)
                        .Database(databaseName)
                        .Username(userName)
                        .Password(password)))
                .ExposeConfiguration(cfg =>
                {
                    var schemaExport = new SchemaExport(cfg);
                    schemaExport.Create(false, true);
                }));


            return new NHibernateCandidateWarehouseRepository(sessionFactory);
        }

        /// <summary>
        /// The persistence configurer comes from NHibernateUtility based on the path; no schema
        /// export runs, so existing rows are kept.
        /// </summary>
        public static IEntryProvider OpenRepository(string dbPath)
        {
            var sessionFactory = BuildSessionFactory(GetBaseConfiguration()
                .Database(NHibernateUtility.GetPersistenceConfigurerForFile(dbPath))
                .Mappings(m => m.FluentMappings.Add<ProteinIsoformSQLiteNhWithCandidatesMap>())
                .ExposeConfiguration(BuildSchema));

            return new NHibernateCandidateWarehouseRepository(sessionFactory);
        }

        public static IEntryProvider OpenRepository(string userName, string password, string databaseName, string dbServer = "localhost")
        {
            var sessionFactory = BuildSessionFactory(GetMySqlBaseConfiguration()
                .Database(MySQLConfiguration.Standard
                    .ConnectionString(cs => cs.Server(dbServer)
                        .Database(databaseName)
                        .Username(userName)
                        .Password(password)))
                .ExposeConfiguration(BuildSchema));

            return new NHibernateCandidateWarehouseRepository(sessionFactory);
        }

        /// <summary>
        /// Adds the MySQL-specific isoform map to the shared base mappings and names the dialect by
        /// its assembly-qualified type name, which NHibernate resolves when the session factory is
        /// built.
        /// </summary>
        private static FluentConfiguration GetMySqlBaseConfiguration()
        {
            return GetBaseConfiguration()
                .Mappings(m => { m.FluentMappings.Add<ProteinIsoformMySqlNhWithCandidatesMap>(); })
                .ExposeConfiguration(cfg =>
                {
                    cfg.SetProperty("dialect", "TopDown.Database.MySql.MySQL5InnoDBDialect, TopDown.Database.MySql");
                });
        }

        /// <summary>
        /// Takes every fluent map in this assembly whose namespace is exactly the candidate
        /// warehouse namespace, not its sub-namespaces, plus the three shared maps; a batch size of
        /// 20 lets inserts be sent in groups of up to 20 statements.
        /// </summary>
        private static FluentConfiguration GetBaseConfiguration()
        {
            return Fluently.Configure()
                .Mappings(m =>
                {
                    m.FluentMappings.AddFromAssemblyOf<NHibernateCandidateWarehouseRepository>(
                        type => type.Namespace != null && type.Namespace == "TopDown.Database.CandidateWarehouse");
                })
                .ExposeConfiguration(cfg => { cfg.SetProperty("adonet.batch_size", "20"); })
                .Mappings(m => { m.FluentMappings.Add<ProteinEntryNhMap>(); })
                .Mappings(m => { m.FluentMappings.Add<ProteinDatabaseCrossReferenceNhMap>(); })
                .Mappings(m => { m.FluentMappings.Add<IsoformFeatureNhMap>(); });
        }

        private static void SetSQLiteJournalMode(ISession session)
        {
            var command = session.CreateSQLQuery("PRAGMA journal_mode=WAL");
            command.ExecuteUpdate();
        }



        /// <summary>
        /// Each parent row is inserted before its children because the child wrappers take the
        /// parent's wrapped object, which supplies the foreign key. A stateless session writes each
        /// insert straight to the database without tracking. The whole input is one transaction, so
        /// an exception before Commit leaves nothing committed. The casts to
        /// ProteinDatabaseCrossReference and ProteinIsoform throw if an entry holds other
        /// implementations.
        /// </summary>
        public void LoadProteinEntries(IEnumerable<ProteinEntry> proteinEntries)
        {
            var entries = proteinEntries.ToList();
            using (var session = _sessionFactory.OpenStatelessSession())
            {
                using (var tx = session.BeginTransaction())
                {
                    foreach (var entry in entries)
                    {
                        var entryNh = ProteinEntryNh.Wrap(entry);
                        session.Insert(entryNh);
                        foreach (var crossReference in entry.CrossReferences)
                        {
                            session.Insert(CrossReferenceNh.Wrap((ProteinDatabaseCrossReference)crossReference, entryNh));
                        }

                        foreach (var entryIsoform in entry.Isoforms)
                        {
                            var isoformNh = ProteinIsoformNh.Wrap((ProteinIsoform)entryIsoform, entryNh);
                            session.Insert(isoformNh);
                            // The built isoform leaves Features null until a feature is added.
                            foreach (var feature in entryIsoform.Features ?? Array.Empty<IProteinFeature>())
                            {
                                session.Insert(IsoformProteinFeatureNh.Wrap(feature, isoformNh));
                            }

                            // Features are already stored at this point; only the candidate
                            // sequences and their children are skipped.
                            if (entryIsoform.CandidateIsoformSequences == null) continue;

                            foreach (var candidateIsoformSequence in entryIsoform.CandidateIsoformSequences)
                            {
                                var candidateSequenceNh = CandidateIsoformSequenceNh.Wrap(candidateIsoformSequence,
                                    isoformNh);
                                session.Insert(candidateSequenceNh);

                                foreach (var modification in candidateIsoformSequence.AppliedSequenceFeatures)
                                {
                                    session.Insert(AppliedSequenceFeatureNh.Wrap(modification, candidateSequenceNh));
                                }

                                foreach (var possibleFeature in candidateIsoformSequence.PossibleModifications)
                                {
                                    session.Insert(PossibleFeatureNh.Wrap(possibleFeature, candidateSequenceNh));
                                }
                            }
                        }
                    }
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// The input is enumerated twice: first every complex is inserted, then every membership,
        /// so membership rows can refer to complexes already stored. The sequence must therefore
        /// yield the same objects on both passes. Domain objects are inserted directly, without the
        /// wrapping used for entries.
        /// </summary>
        public void LoadComplexMemberships(IEnumerable<ProteinComplex> proteinComplexes)
        {
            using (var session = _sessionFactory.OpenStatelessSession())
            {
                using (var tx = session.BeginTransaction())
                {
                    foreach (var proteinComplex in proteinComplexes)
                    {
                        session.Insert(proteinComplex);                        
                    }

                    foreach (var proteinComplex in proteinComplexes)
                    {
                        foreach (var membership in proteinComplex.Memberships)
                        {
                            session.Insert(membership);
                        }
                    }


                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// SingleOrDefault gives null when no row matches and throws when more than one row has the
        /// accession number.
        /// </summary>
        public ProteinEntry GetProteinEntry(string accessionNumber)
        {
               var entryNh = StatelessSession.QueryOver<ProteinEntryNh>()
                    .Where(x=>x.AccessionNumber == accessionNumber).SingleOrDefault();
               return entryNh == null ? null : CreateEntry(entryNh);
        }

        public IEnumerable<ProteinEntry> GetProteinEntries()
        {
            // With an empty table the nullable Max is null, so the comparison in the loop
            // condition is false and nothing is yielded. The method is an iterator, so no query
            // runs until the caller starts enumerating.
            var maxId = StatelessSession.Query<ProteinEntryNh>().Max(x => (int?)x.Id);
            const int batchSize = 350;

            // Each batch is a range of Id up to the largest Id read once up front (no LIMIT, which
            // MySQL refuses inside the subselect that fetches the collections), so rows inserted
            // while the caller is still enumerating can be missed. With a batch size of 350, the
            // queries read Ids 0-349, 350-699 and so on.
            for (var i = 0; i <= maxId; i += batchSize)
            {
                // Gaps in Id only make a batch smaller or empty; the loop still advances by 350
                // each pass.
                var batchEntriesNh = StatelessSession.QueryOver<ProteinEntryNh>().Where(x => x.Id >= i && x.Id < i + batchSize).List();
                foreach (var entryNh in batchEntriesNh)
                {
                    yield return CreateEntry(entryNh);
                }
            }
        }

        /// <summary>
        /// Rebuilds the domain entry, then maps each isoform with the entry as parent, copies its
        /// features through AddFeature and appends mapped candidate sequences. The append assumes
        /// the mapped isoform's CandidateIsoformSequences collection is not null.
        /// </summary>
        private ProteinEntry CreateEntry(ProteinEntryNh entryNh)
        {
            var entry = entryNh.Map();
            foreach (var isoformNh in entryNh.Isoforms)
            {
                var isoform = isoformNh.Map(entry);

                foreach (var feature in isoformNh.Features) isoform.AddFeature(feature);
                if (isoformNh.CandidateIsoformSequences == null) continue;
                foreach (var candidateIsoformSequenceNh in isoformNh.CandidateIsoformSequences)
                {
                    var candidateIsoformSequence = CandidateIsoformSequenceNh.Map(candidateIsoformSequenceNh, isoform);
                    isoform.CandidateIsoformSequences.Add(candidateIsoformSequence);
                }
            }
            return entry;
        }

        public int GetEntryCount()
        {
            // Counts rows with the stateful Session from the base class, unlike the other reads,
            // which use the StatelessSession.
            return Session.QueryOver<ProteinEntryNh>().RowCount();
        }
    }
}
