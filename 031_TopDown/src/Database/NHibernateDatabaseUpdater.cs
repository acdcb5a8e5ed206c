/*
 * Brings an existing database forward from an older schema version through sessions opened from
 * one shared session factory. BeforeSchemaUpdate drops and renames tables. Update then migrates
 * data in ascending version steps, each run only when the stored version is below its threshold.
 * Update's steps read tables under the names BeforeSchemaUpdate gives them, so both take the same
 * currentVersion and run in that order. Most steps open their own stateless session and
 * transaction and run native SQL through ExecuteSqlCommand, while others load reference data
 * through a repository. A database at exactly DurbinVersion takes its own branch in both methods,
 * and Update always ends by running analyze.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using TopDown.Chemistry;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Mocks;
using TopDown.MassSpectrometry;
using TopDownProteomics.Chemistry;
using MockStandardInformationProvider = TopDown.Tests.MockCoreInformationProvider;

namespace TopDown.Database
{
    /// <summary>
    /// Holds only the session factory and keeps no state between calls; each step opens, commits
    /// and closes its own sessions.
    /// </summary>
    internal class NHibernateDatabaseUpdater
    {
        /// <summary>
        /// Only an exact match takes the Durbin branch; Version compares every part, so a value
        /// built as new Version(3, 2) does not equal this one.
        /// </summary>
        public readonly Version DurbinVersion = new Version(3, 2, 0);

        #region Private Fields

        private readonly ISessionFactory _sessionFactory;

        #endregion

        #region Public Constructors

        public NHibernateDatabaseUpdater(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Each check compares against a fixed threshold, so one call can run several blocks: 2.0
        /// drops the three fragmentation tables, renames Analysis, ScanHeader, ProteinEntry and
        /// Proteoform, and skips the Durbin drops. Every drop and rename ignores errors, so a table
        /// that is already gone or renamed causes no failure.
        /// </summary>
        public void BeforeSchemaUpdate(Version currentVersion)
        {
            if (currentVersion < new Version(2, 4))
            {
                RemoveTable("IonPairFragmentationMethodMap");

                RemoveTable("IonType");

                RemoveTable("FragmentationMethod");
            }

            // Update's Version3To301 writes to ProcessingRun, so this rename has to happen first.
            if (currentVersion < new Version(3, 0, 1))
            {
                RenameTable("Analysis", "ProcessingRun");
            }

            // DurbinUpgrade in Update calls DatabaseInitializer.InitializeCoreDatabase after these
            // reference tables are gone.
            if (currentVersion == DurbinVersion)
            {
                RemoveTable("PdsMetadata");

                RemoveTable("Terminus");

                RemoveTable("IonPair");

                RemoveTable("CommonMass");

                RemoveTable("AminoAcid");

                RemoveTable("Isotope");

                RemoveTable("Element");

                RemoveTable("ModificationRelationship");

                RemoveTable("ModificationRolePairMap");

                RemoveTable("Modification");

                RemoveTable("ModificationRole");

                RemoveTable("EnzymeCuts");

                RemoveTable("CleavageInhibitors");

                RemoveTable("CleavageRule");
            }

            if (currentVersion < new Version(4, 3))
            {
                // Keeps the old rows under ScanHeaderOld so that DurbinUpgrade can copy them into
                // the new ScanHeader table.
                RenameTable("ScanHeader", "ScanHeaderOld");
            }

            if (currentVersion < new Version(4, 5, 2))
            {
                // Version444To45 updates Entry and ChemicalProteoform, which exist under these
                // names only after these renames.
                RenameTable("ProteinEntry", "Entry");

                RenameTable("Proteoform", "ChemicalProteoform");
            }
        }

        /// <summary>
        /// Runs every step whose threshold is above currentVersion, in ascending order, so each
        /// step sees the data left by the ones before it. For example, 3.0.3 skips all steps
        /// through Version301To303 and runs Version304To305, Version31To32, VersionTo424,
        /// VersionTo422, VersionTo43, Version44To442 and Version444To45.
        /// </summary>
        public void Update(Version currentVersion, Version targetVersion)
        {
            if (currentVersion < new Version(1, 1))
            {
                Version10To11();
            }

            if (currentVersion < new Version(1, 2))
            {
                Version11To12();
            }

            if (currentVersion < new Version(1, 3))
            {
                Version12To13();
            }

            if (currentVersion < new Version(1, 4))
            {
                Version13To14();
            }

            if (currentVersion < new Version(1, 5))
            {
                Version14To15();
            }

            if (currentVersion < new Version(1, 6))
            {
                Version15To16();
            }

            if (currentVersion < new Version(1, 7))
            {
                Version16To17();
            }

            if (currentVersion < new Version(1, 8))
            {
                Version17To18();
            }

            if (currentVersion < new Version(1, 9))
            {
                Version18To19();
            }

            if (currentVersion < new Version(2, 0))
            {
                Version19To20();
            }

            if (currentVersion < new Version(2, 4))
            {
                Version20To204();
            }

            if (currentVersion < new Version(3, 0))
            {
                Version204To30();
            }

            if (currentVersion < new Version(3, 0, 1))
            {
                Version3To301();
            }

            if (currentVersion < new Version(3, 0, 3))
            {
                Version301To303();
            }

            if (currentVersion < new Version(3, 0, 5))
            {
                Version304To305();
            }

            if (currentVersion < new Version(3, 2, 0))
            {
                Version31To32();
            }

            if (currentVersion < new Version(4, 2, 4))
            {
                VersionTo424();
            }

            // At exactly DurbinVersion, DurbinUpgrade takes the place of VersionTo422 and
            // VersionTo43; every other version below 4.3 runs those two instead.
            if (currentVersion == DurbinVersion)
            {
                DurbinUpgrade();
            }
            else
            {
                if (currentVersion < new Version(4, 2, 2))
                {
                    VersionTo422();
                }

                if (currentVersion < new Version(4, 3))
                {
                    VersionTo43();
                }
            }

            if (currentVersion < new Version(4, 4, 2))
            {
                Version44To442();
            }

            if (currentVersion < new Version(4, 5, 2))
            {
                Version444To45();
            }

            // Runs on every call, even when no step above ran, and its errors are not ignored.
            AnalyzeDatabase();
        }

        /// <summary>
        /// First rebuilds the core reference data through a repository that commits on its own,
        /// then moves the old scan data in one stateless transaction. None of the SQL here ignores
        /// errors, so a failing statement leaves the block before Commit and this transaction is
        /// never committed.
        /// </summary>
        private void DurbinUpgrade()
        {
            var databaseInitializer = new DatabaseInitializer();

            using (ICoreInformationRepository organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                databaseInitializer.InitializeCoreDatabase(organizationRepository, false, false);

                organizationRepository.Commit();
            }

            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                // Builds one ScanHeader per old header by joining it through its AveragedScan to
                // the Target. Level and fragmentation settings come from the averaged scan, and
                // the fragmentation m/z and data file come from the target; DetectionType is set
                // to 1.
                ExecuteSqlCommand(statelessSession, "insert into ScanHeader (Id, ScanIndex, RetentionTime, DetectionType, Level, FragmentationMz, FragmentationMethodId, FragmentationEnergy, DataFileId) select h.Id, h.ScanIndex, h.RetentionTime, 1, a.Level, t.Mz, a.FragmentationMethodId, a.FragmentationEnergy, t.DataFileId from Target t inner join AveragedScan a on a.TargetId = t.Id inner join ScanHeaderOld h on h.AveragedScanId = a.Id;");

                // Each AveragedScan becomes a Spectrum with the same Id, so the statements below
                // can use AveragedScan ids as spectrum ids.
                ExecuteSqlCommand(statelessSession, "insert into Spectrum select a.Id, 1, a.FragmentationMethodId, a.Level, 1 from AveragedScan a");

                // The mapping row reuses the header Id as its own Id.
                ExecuteSqlCommand(statelessSession, "insert into ScanHeaderToSpectrum select h.Id, h.Id, a.Id from AveragedScan a inner join ScanHeaderOld h on h.AveragedScanId = a.Id;");


                // Copies MassType from the averaged scan onto each NeutralMass so the next insert
                // can read it as n.MassType.
                ExecuteSqlCommand(statelessSession, "update NeutralMass set MassType = (select MassType from AveragedScan where Id = NeutralMass.AveragedScanId);");

                // Each ScanWindow becomes one ChargeStateObservation with the same Id, linked to
                // its averaged scan (now a spectrum) and its neutral mass.
                ExecuteSqlCommand(statelessSession, "insert into ChargeStateObservation select w.Id, a.Id, w.Mz, 0, w.ChargeState, 0, n.Intensity, n.MassType, n.Id from AveragedScan a inner join NeutralMass n on n.AveragedScanId = a.Id inner join ScanWindow w on w.NeutralMassId = n.Id;");

                // Follows the chain Target, AveragedScan, NeutralMass, ChargeStateObservation, so
                // it must run after the insert above that creates those observations.
                ExecuteSqlCommand(statelessSession, "insert into TargetObservedChargeStateMapping select o.Id, a.Id, n.Id, o.Id, t.Id from Target t inner join AveragedScan a on a.TargetId = t.Id inner join NeutralMass n on n.AveragedScanid = a.Id inner join ChargeStateObservation o on o.NeutralMassId = n.Id;");

                // Every modification becomes a PSI-MOD entry keyed by its PsiModId; the hash below
                // reads these two columns, so this update comes first.
                ExecuteSqlCommand(statelessSession, "update AAModification set ModificationSetId = 'PSI-MOD', ModificationId = PsiModId;");

                // Joins a proteoform's modifications as set:id@index with '|' between them. For
                // example, PSI-MOD 35 at index 4 and PSI-MOD 21 at index 10 give
                // PSI-MOD:35@4|PSI-MOD:21@10. The query does not fix group_concat's order, and a
                // proteoform with no modifications gets null.
                ExecuteSqlCommand(statelessSession, "update Proteoform set ModificationHash = (SELECT group_concat(ModificationSetId ||':'||ModificationId||'@'||ModificationIndex, '|') FROM AAModification WHERE ProteoformId = Proteoform.Id GROUP BY ProteoformId)");

                ExecuteSqlCommand(statelessSession, "update Hit set CScore = 1;");

                // Pairs each data file with the processing run whose Id equals the file's SQLite
                // rowid, putting zeros in the three remaining columns.
                ExecuteSqlCommand(statelessSession, "insert into ProcessingRunDataFileMapping select f.Id, p.Id, 0, 0, 0 from DataFile f inner join ProcessingRun p on p.Id = f.rowid;");

                ExecuteSqlCommand(statelessSession, "update ProcessingRun set Status = 3, ProcessingType = 'TopDown.Interfaces.ITargetCreator';");

                transaction.Commit();
            }
        }

        /// <summary>
        /// Fills SpectrumId on each SpectrumDataArray row from its SpectrumData row. Any exception
        /// in this step, including one from opening the session, is caught and dropped, so Update
        /// carries on with later steps.
        /// </summary>
        private void Version44To442()
        {
            try
            {
                using (var statelessSession = _sessionFactory.OpenStatelessSession())
                using (var transaction = statelessSession.BeginTransaction())
                {
                    ExecuteSqlCommand(statelessSession, "\r\nupdate SpectrumDataArray set SpectrumId = (select SpectrumId from SpectrumData where Id = SpectrumDataArray.SpectrumDataId)");

                    transaction.Commit();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The two tables are dropped only after the copy has been committed. The two copies and
        /// the Hit update throw on errors; the other statements ignore them.
        /// </summary>
        private void Version444To45()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                // IFNULL turns a missing PriorWeight into 1.0 and keeps any existing value.
                ExecuteSqlCommand(statelessSession, "update Isoform set Sequence = UnmodifiedSequence, EntryId = ProteinEntryId, PriorWeight = IFNULL(PriorWeight, 1.0)", true);

                ExecuteSqlCommand(statelessSession, "update ChemicalProteoform set Sequence = UnmodifiedSequence", true);

                // Each modification becomes a one-residue feature of Type 4 with an Id built from
                // its numbers. For example, proteoform 7 with modification 35 at index 12 gives 7
                // * 100000 + 12 + 35 * 1000 = 735012.
                ExecuteSqlCommand(statelessSession, "insert into ChemicalProteoformFeature (Id, Type, ChemicalProteoformId, ModificationSetId, ModificationId, StartIndex, EndIndex) select a.ProteoformId * 100000 + a.ModificationIndex + a.ModificationId * 1000, 4, a.ProteoformId, a.ModificationSetId, a.ModificationId, a.ModificationIndex, a.ModificationIndex from AAModification a;");

                // The Id combines both keys in the same way, so proteoform 7 with isoform 42 gives
                // 700042; the old pair's range is kept as StartIndex and EndIndex.
                ExecuteSqlCommand(statelessSession, "insert into BiologicalProteoform (Id, StartIndex, EndIndex, IsoformId, ChemicalProteoformId) select a.ProteoformId * 100000 + a.IsoformId, a.StartIndex, a.EndIndex, a.IsoformId, a.ProteoformId from ProteoformIsoformPair a");

                ExecuteSqlCommand(statelessSession, "update Entry set PriorWeight = IFNULL(PriorWeight, 1.0)", true);

                ExecuteSqlCommand(statelessSession, "update Hit set ChemicalProteoformId = ProteoformId");

                transaction.Commit();
            }

            RemoveTable("AAModification");

            RemoveTable("ProteoformIsoformPair");
        }

        /// <summary>
        /// Runs one native SQL statement in the caller's session and transaction. With
        /// ignoreExceptions set, a failing statement is skipped, and the caller's remaining
        /// statements still run and are committed in the same transaction. Otherwise the exception
        /// propagates and the caller never reaches its Commit.
        /// </summary>
        private static void ExecuteSqlCommand(IStatelessSession statelessSession, string sql, bool ignoreExceptions = false)
        {
            try
            {
                statelessSession.CreateSQLQuery(sql).ExecuteUpdate();
            }
            catch
            {
                if (!ignoreExceptions)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts one Reference row per value of enum T straight through the stateless session, so
        /// each row goes to the database at once without change tracking.
        /// </summary>
        private void LoadEnum<T>(IStatelessSession statelessSession)
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                statelessSession.Insert(new Reference<T>(value));
            }
        }

        /// <summary>
        /// Drops the table in its own committed transaction. "if exists" makes a missing table no
        /// error, and other errors are ignored as well. The name goes into the SQL text as it is.
        /// </summary>
        private void RemoveTable(string name)
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "drop table if exists " + name, true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Renames the table in its own committed transaction with errors ignored, so a missing old
        /// table or a taken new name leaves the database as it was and the upgrade continues.
        /// </summary>
        private void RenameTable(string oldName, string newName)
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "alter table " + oldName + " rename to " + newName, true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Moves the isoform link off Proteoform into ProteoformIsoformPair. The order matters: the
        /// pair insert joins on Proteoform.IsoformId, which the last statement clears.
        /// </summary>
        private void Version10To11()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "update Proteoform set BasicSequence = (select BasicSequence from Isoform i where i.Id = Proteoform.IsoformId)");

                // Each pair spans the whole isoform sequence with zero-based ends, so a
                // 120-residue sequence gives 0 to 119.
                ExecuteSqlCommand(statelessSession, "insert into ProteoformIsoformPair select i.Id, p.Id, 0, length(i.BasicSequence) - 1 from Isoform i inner join Proteoform p on p.IsoformId = i.Id");

                ExecuteSqlCommand(statelessSession, "update Proteoform set IsoformId = null;");

                transaction.Commit();
            }
        }

        private void Version11To12()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "update Hit set ProbabilityScore = DisplayScore;");

                transaction.Commit();
            }
        }

        private void Version12To13()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "insert into PdsMetadata VALUES (\"projectName\", (select Name from ProjectLevel where Id = 101));", true);

                transaction.Commit();
            }
        }

        private void Version13To14()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                // Both mass columns start from the single old TheoreticalMass.
                ExecuteSqlCommand(statelessSession, "update Proteoform set MonoisotopicMass = TheoreticalMass, AverageMass = TheoreticalMass;", true);

                // Each Hit takes its TargetId from its SearchRun.
                ExecuteSqlCommand(statelessSession, "update Hit set TargetId = (select TargetId from SearchRun where Id = Hit.SearchRunId);", true);

                transaction.Commit();
            }
        }

        private void Version14To15()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "update Proteoform set UnmodifiedSequence = BasicSequence;", true);

                ExecuteSqlCommand(statelessSession, "update Isoform set UnmodifiedSequence = BasicSequence;", true);

                transaction.Commit();
            }
        }

        private void Version15To16()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "update Hit set ParsimonyScore = 1.0;", true);

                transaction.Commit();
            }
        }

        private void Version16To17()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                // Loads the DataFileStatus reference rows inside this step's transaction, so they
                // are committed together with the column changes below.
                LoadEnum<DataFileStatus>(statelessSession);

                ExecuteSqlCommand(statelessSession, "alter table Proteoform change BasicSequence UnmodifiedSequence varchar(64000) CHARACTER SET latin1;", true);

                ExecuteSqlCommand(statelessSession, "alter table Isoform change BasicSequence UnmodifiedSequence varchar(64000) CHARACTER SET latin1;", true);

                transaction.Commit();
            }
        }

        private void Version17To18()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "update DataFile set Status = 3;", true);

                transaction.Commit();
            }
        }

        private void Version18To19()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                // BestProbabilityScore copies the old BestScore, while the lambda and parsimony
                // bests start at 0 and 1 on every row.
                ExecuteSqlCommand(statelessSession, "update DataFileProteinEntryIndex set BestProbabilityScore = BestScore;", true);

                ExecuteSqlCommand(statelessSession, "update DataFileProteinEntryIndex set BestLambdaScore = 0;", true);

                ExecuteSqlCommand(statelessSession, "update DataFileProteinEntryIndex set BestParsimonyScore = 1;", true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Runs the core database initialization through a repository with its own commit; the call
        /// differs from DurbinUpgrade's only in the third argument.
        /// </summary>
        private void Version19To20()
        {
            var databaseInitializer = new DatabaseInitializer();

            using (ICoreInformationRepository organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                databaseInitializer.InitializeCoreDatabase(organizationRepository, false, true);

                organizationRepository.Commit();
            }
        }

        /// <summary>
        /// Works in three separately committed phases. First it tags ion types with an IonPair
        /// number by name. Then it loads fragmentation method mappings from
        /// MockStandardInformationProvider through a repository. Finally it turns AveragedScan's
        /// numeric FragmentationMethod into a string id.
        /// </summary>
        private void Version20To204()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                // A and X share pair 0, B and Y pair 1, and C and Zdot pair 2.
                ExecuteSqlCommand(statelessSession, "update IonType set IonPair = 0 where Name = 'A';", true);

                ExecuteSqlCommand(statelessSession, "update IonType set IonPair = 0 where Name = 'X';", true);

                ExecuteSqlCommand(statelessSession, "update IonType set IonPair = 1 where Name = 'B';", true);

                ExecuteSqlCommand(statelessSession, "update IonType set IonPair = 1 where Name = 'Y';", true);

                ExecuteSqlCommand(statelessSession, "update IonType set IonPair = 2 where Name = 'C';", true);

                ExecuteSqlCommand(statelessSession, "update IonType set IonPair = 2 where Name = 'Zdot';", true);

                transaction.Commit();
            }

            var databaseInitializer = new DatabaseInitializer();
            var standardInformationProvider = new MockStandardInformationProvider();

            using (ICoreInformationRepository organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                databaseInitializer.LoadFragmentationMethodMappings(standardInformationProvider, organizationRepository);

                organizationRepository.Commit();
            }

            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                // Maps values 0 to 5 onto CID, ECD, IRMPD, HCD, ETD and UVPD; any other value
                // leaves FragmentationMethodId unchanged.
                ExecuteSqlCommand(statelessSession, "update AveragedScan set FragmentationMethodId = 'CID' where FragmentationMethod = 0;", true);

                ExecuteSqlCommand(statelessSession, "update AveragedScan set FragmentationMethodId = 'ECD' where FragmentationMethod = 1;", true);

                ExecuteSqlCommand(statelessSession, "update AveragedScan set FragmentationMethodId = 'IRMPD' where FragmentationMethod = 2;", true);

                ExecuteSqlCommand(statelessSession, "update AveragedScan set FragmentationMethodId = 'HCD' where FragmentationMethod = 3;", true);

                ExecuteSqlCommand(statelessSession, "update AveragedScan set FragmentationMethodId = 'ETD' where FragmentationMethod = 4;", true);

                ExecuteSqlCommand(statelessSession, "update AveragedScan set FragmentationMethodId = 'UVPD' where FragmentationMethod = 5;", true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Turns the ion counts and matching precursor stored on each Hit into a FragmentCoverage
        /// entity, inserts it and points the Hit at it, all in one stateless transaction. The
        /// Target and NeutralMass passed in are built from ids, with zeros for their other values.
        /// </summary>
        private void Version204To30()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                foreach (object[] resultTuple in statelessSession.CreateSQLQuery("select h.TargetId, h.Id, h.MatchingPrecursorId, h.NTerminalIons, h.CTerminalIons from Hit h").List())
                {
                    int targetId = Convert.ToInt32(resultTuple[0]);
                    int hitId = Convert.ToInt32(resultTuple[1]);
                    // A null MatchingPrecursorId stays null, so no MatchingPrecursor is set below.
                    int? matchingPrecursorId = resultTuple[2] == null ? (int?)null : Convert.ToInt32(resultTuple[2]);
                    int numNIons = Convert.ToInt32(resultTuple[3]);
                    int numCIons = Convert.ToInt32(resultTuple[4]);

                    var fragmentCoverage = new Results.FragmentCoverage(Target.CreateDummyTarget(targetId, 0))
                    {
                        NTerminalIons = numNIons,
                        CTerminalIons = numCIons
                    };

                    if (matchingPrecursorId.HasValue)
                    {
                        fragmentCoverage.MatchingPrecursor = new InstrumentData.NeutralMass(matchingPrecursorId.Value, 0, 0, 0);
                    }

                    statelessSession.Insert(fragmentCoverage);

                    // The stateless session tracks nothing, so the Hit is read, changed and
                    // written back with an explicit Update.
                    var hit = statelessSession.Get<Results.Hit>(hitId);

                    hit.FragmentCoverage = fragmentCoverage;

                    statelessSession.Update(hit);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Copies run times and data file mappings into their new places, marks every ParameterSet
        /// as default and adds three common masses through a repository. Only after that does it
        /// drop AnalysisDataFileMapping, whose rows the insert reads.
        /// </summary>
        private void Version3To301()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "update ProcessingRun set SearchRunTime = RunTime;", true);

                // AnalysisId becomes ProcessingRunId; errors are ignored, so a missing source
                // table adds no rows.
                ExecuteSqlCommand(statelessSession,
    "\r\ninsert into ProcessingRunDataFileMapping (DataFileId,ProcessingRunId,DecoyHitCount,DecoySumScores,DecoySumLogScores) \r\nselect DataFileId,AnalysisId,DecoyHitCount,DecoySumScores,DecoySumLogScores\r\nfrom AnalysisDataFileMapping;", true);

                ExecuteSqlCommand(statelessSession, "update ParameterSet set IsDefault = 1;", true);

                transaction.Commit();
            }

            using (ICoreInformationRepository organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                organizationRepository.LoadCommonMass("proton", 1.00727646688, 1.00727646688);
                organizationRepository.LoadCommonMass("neutron", 1.0086649156, 1.0086649156);
                organizationRepository.LoadCommonMass("electron", 0.00054857990945, 0.00054857990945);
                organizationRepository.Commit();
            }
            RemoveTable("AnalysisDataFileMapping");
        }

        /// <summary>
        /// Adds SID only when the repository has no method by that name, and maps it to the N- and
        /// C-terminal ion types of the BY pair.
        /// </summary>
        private void Version301To303()
        {
            using (var organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                if (organizationRepository.GetFragmentationMethod("SID") == null)
                {
                    IonType aIon = organizationRepository.GetIonType(IonPair.BY, Terminus.N);
                    IonType xIon = organizationRepository.GetIonType(IonPair.BY, Terminus.C);

                    var fragmentationMethod = new FragmentationMethod("SID", "in-source collision-induced dissociation", "MS:1001880");
                    organizationRepository.LoadFragmentationMethods(new[] { fragmentationMethod });
                    organizationRepository.LoadIonTypeFragmentationMethodMapping(aIon, fragmentationMethod);
                    organizationRepository.LoadIonTypeFragmentationMethodMapping(xIon, fragmentationMethod);
                }

                var sulfur = organizationRepository.GetElement(16) as Element;
                // Only when element 16 has exactly four isotopes does it get a fifth, built from
                // (16, 35, 0); an element already holding five is left as it is.
                if (sulfur.Isotopes.Count == 4)
                {
                    sulfur = new Element(sulfur.AtomicNumber, sulfur.Symbol, sulfur.Name, sulfur.Isotopes.Concat(new[] { new Isotope(16, 35, 0) }));
                    organizationRepository.LoadElements(new[] { sulfur });
                }

                organizationRepository.Commit();
            }
        }

        private void Version304To305()
        {
            using (ICoreInformationRepository organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                organizationRepository.LoadCommonMass("isotope_difference", 1.003354838, 1.003354838);
                organizationRepository.Commit();
            }
        }

        private void Version31To32()
        {
            var databaseInitializer = new DatabaseInitializer();

            using (ICoreInformationRepository coreInformationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                // Loads custom modifications and commits them in one repository transaction.
                databaseInitializer.LoadCustomModifications(coreInformationRepository);

                coreInformationRepository.Commit();
            }
        }

        private void VersionTo422()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                // Copies each row's Id into ModificationId; errors are ignored.
                ExecuteSqlCommand(statelessSession, "update ModificationRolePairMap set ModificationId = Id;", true);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds a combined fragmentation method with no accession and maps it to all four ion
        /// types: the N- and C-terminal ions of both the BY and the CZ pair.
        /// </summary>
        private void VersionTo424()
        {
            using (var organizationRepository = new NHibernateOrganizationRepository(_sessionFactory, true))
            {
                IonType bIon = organizationRepository.GetIonType(IonPair.BY, Terminus.N);
                IonType yIon = organizationRepository.GetIonType(IonPair.BY, Terminus.C);
                IonType cIon = organizationRepository.GetIonType(IonPair.CZ, Terminus.N);
                IonType zDotIon = organizationRepository.GetIonType(IonPair.CZ, Terminus.C);

                var fragmentationMethod = new FragmentationMethod("BY and CZ*", "Combined fragmentation producing BY and CZ* ions.", null);
                organizationRepository.LoadFragmentationMethods(new[] { fragmentationMethod });
                organizationRepository.LoadIonTypeFragmentationMethodMapping(bIon, fragmentationMethod);
                organizationRepository.LoadIonTypeFragmentationMethodMapping(yIon, fragmentationMethod);
                organizationRepository.LoadIonTypeFragmentationMethodMapping(cIon, fragmentationMethod);
                organizationRepository.LoadIonTypeFragmentationMethodMapping(zDotIon, fragmentationMethod);

                organizationRepository.Commit();
            }
        }

        /// <summary>
        /// Builds a ScanHeader and a ScanHeaderToSpectrum row for each SpectrumScanHeader, reusing
        /// the header Id, with DetectionType 1 and the level and data file of its spectrum. Neither
        /// statement ignores errors.
        /// </summary>
        private void VersionTo43()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession,
    "\r\ninsert into ScanHeader(Id, FragmentationEnergy, ScanIndex, RetentionTime, DataFileId, DetectionType, Level)\r\nselect h.Id, h.FragmentationEnergy, h.ScanIndex, h.RetentionTime, s.DataFileId, 1, s.Level \r\nfrom Spectrum s \r\ninner join SpectrumScanHeader h on h.SpectrumId = s.Id;");

                ExecuteSqlCommand(statelessSession,
    "insert into ScanHeaderToSpectrum select h.Id, s.Id from Spectrum s inner join SpectrumScanHeader h on h.SpectrumId = s.Id;");

                transaction.Commit();
            }
        }

        /// <summary>
        /// SQLite's analyze gathers table and index statistics for the query planner.
        /// </summary>
        private void AnalyzeDatabase()
        {
            using (var statelessSession = _sessionFactory.OpenStatelessSession())
            using (var transaction = statelessSession.BeginTransaction())
            {
                ExecuteSqlCommand(statelessSession, "analyze;");

                transaction.Commit();
            }
        }

        #endregion
    }
}
