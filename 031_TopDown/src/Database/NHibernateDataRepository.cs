/*
 * Reads and writes a proteomics result store through NHibernate. Domain objects such as fragment
 * coverages, targets, neutral masses, spectra and data files are built either from mapped
 * persistence entities or from native SQL rows. Reads mix the change-tracking Session (QueryOver
 * on the Nh entities) with the StatelessSession (SQL with typed scalars and AliasToBean), while
 * every write goes through the StatelessSession. Mapping helpers carry per-call dictionaries keyed
 * by id, so each referenced target, spectrum summary, neutral mass summary, proteoform, isoform or
 * entry is loaded or mapped once per call and shared by all results. Writes run inside the
 * transaction opened by CreateTransaction and become durable only when Commit runs; RemoveDataFile
 * is the only method here that commits by itself.
 */
using TopDown.Results;
namespace TopDown.Database
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using NHibernate;
    using NHibernate.Criterion;
    using NHibernate.SqlCommand;
    using NHibernate.Transform;
    using NHibernate.Type;
    using TopDown.InstrumentData;
    using TopDown.Interfaces;
    using TopDown.Database.NHibernateEntities;
    using TopDown.Tools;
    using TopDown.Proteomics;
    using TopDown.Search;
    using Results;
    using MathNet.Numerics.Distributions;
    using Database.ProteomicsDataSet;
    using Database.ProteoformMapping;
    using TopDown.Domain.Results;
    using TopDown.ResultReport;
    using DetectionType = TopDown.InstrumentData.DetectionType;

    /// <summary>
    /// NHibernate specific repository meant to expose a base CRUD functionality for all the data
    /// repository for the app developers
    /// does not expose session directly, only through methods in order to make sure we do not break
    /// responsibilities 
    /// </summary>
    public class NHibernateDataRepository : NHibernateRepositoryBase, IProteomicsDataSetRepository
    {
        /// <summary>
        /// Transaction opened on the stateless session by CreateTransaction and finished by Commit.
        /// It stays null until CreateTransaction runs, which the constructor does only when
        /// autoCreateTransaction is true.
        /// </summary>
        private ITransaction _transaction;

        /// <summary>
        /// Both arguments go to the base class first, so its sessions exist before
        /// CreateTransaction uses StatelessSession.
        /// </summary>
        internal NHibernateDataRepository(ISessionFactory sessionFactory, bool autoCreateTransaction)
            : base(sessionFactory, autoCreateTransaction)
        {
            // CreateTransaction is sealed, so this call from the constructor runs this class's
            // version. With the flag set, a read-committed transaction is open from the start and
            // Commit can be called without an explicit CreateTransaction.
            if (autoCreateTransaction)
            {
                this.CreateTransaction();
            }
        }

        /// <summary>
        /// All requested coverages come from one IN query on the tracking session and are then
        /// mapped together, so coverages on the same target or proteoform share one instance. No
        /// ordering is requested, so the results need not follow the order of the ids.
        /// </summary>
        public ICollection<FragmentCoverage> GetFragmentCoverages(IEnumerable<int> fragmentCoverageIds)
        {
            // The ids are materialized with ToList because IsIn takes a collection and the
            // enumerable may be lazy.
            IList<FragmentCoverageNh> result = this.Session.QueryOver<FragmentCoverageNh>()
                .WhereRestrictionOn(x => x.Id).IsIn(fragmentCoverageIds.ToList())
                .List();

            return this.GetFragmentCoveragesAux(result);
        }

        public ICollection<FragmentCoverage> GetHits(int targetId)
        {
            // FlushMode.Never stops the tracking session from flushing pending changes
            // automatically before this and any later query. The setting stays on the session
            // after this method returns and affects every later call on this repository.
            this.Session.FlushMode = FlushMode.Never;
            IList<FragmentCoverageNh> result = this.Session.QueryOver<FragmentCoverageNh>()
                .Where(t => t.TargetId == targetId)
                .List();

            return this.GetFragmentCoveragesAux(result);
        }

        public FragmentCoverage GetFragmentCoverage(int fragmentCoverageId)
        {
            IList<FragmentCoverageNh> result = this.Session.QueryOver<FragmentCoverageNh>()
                .Where(t => t.Id == fragmentCoverageId)
                .List();

            // Id is the key, so the list has zero or one entity; SingleOrDefault gives null when
            // the id is unknown.
            return this.GetFragmentCoveragesAux(result)
                .SingleOrDefault();
        }

        /// <summary>
        /// Turns coverage entities into domain FragmentCoverage objects. Each one gets a
        /// ProcessingRun stub holding only its id, a matching precursor summary, the ion counts,
        /// the decoy flag, the target, its hits and its matched theoretical fragments. Targets are
        /// cached per call by TargetId, and the proteoform, isoform and entry dictionaries go to
        /// MapProteoform, so shared objects are mapped once. Example: three coverages on target 7
        /// run GetTargetSummary once and all three reference the same Target. Precursor and
        /// fragment-match neutral masses are not cached and cost one query each.
        /// </summary>
        private ICollection<FragmentCoverage> GetFragmentCoveragesAux(IEnumerable<FragmentCoverageNh> result)
        {
            var fragmentCoverages = new List<FragmentCoverage>();
            var targetSummaries = new Dictionary<int, Target>();
            var proteoforms = new Dictionary<int, ChemicalProteoform>();
            var isoforms = new Dictionary<int, ProteinIsoform>();
            var entries = new Dictionary<int, ProteinEntry>();

            foreach (var fc in result)
            {
                var fragmentCoverage = new FragmentCoverage
                {
                    Id = fc.Id,
                    ProcessingRun = new ProcessingRun
                    {
                        Id = fc.ProcessingRunId
                    },
                };
                // A null MatchingPrecursorId skips the lookup. Otherwise a separate SQL query runs
                // for this coverage, even when another coverage uses the same neutral mass.
                fragmentCoverage.MatchingPrecursor = fc.MatchingPrecursorId == null ? null : this.GetNeutralMassSummary((int)fc.MatchingPrecursorId);
                fragmentCoverage.NTerminalIons = fc.NTerminalIons;
                fragmentCoverage.CTerminalIons = fc.CTerminalIons;
                fragmentCoverage.IsDecoy = fc.IsDecoy;

                // The target cache is local to this call, so separate calls load the same target
                // again.
                if (targetSummaries.ContainsKey(fc.TargetId))
                {
                    fragmentCoverage.Target = targetSummaries[fc.TargetId];
                }
                else
                {
                    // GetTargetSummary carries only id, comment, m/z and a count of level-2
                    // spectra, not the spectrum mappings. A target with no mapped level-2 spectrum
                    // gives no row, so Target becomes null, and that null is cached for later
                    // coverages of the same target.
                    fragmentCoverage.Target = this.GetTargetSummary(fc.TargetId);
                    targetSummaries.Add(fc.TargetId, fragmentCoverage.Target);
                }

                // map hits
                if (fc.Hits != null)
                {
                    // Hits with no proteoform are skipped and never reach the coverage.
                    foreach (var hit in fc.Hits)
                    {
                        if (hit.Proteoform != null)
                        {
                            // The three caches are shared across all coverages in this call, so a
                            // proteoform hit by several coverages is mapped only once.
                            var proteoform = this.MapProteoform(hit.Proteoform, proteoforms, isoforms, entries);
                            hit.MapAndAdd(fragmentCoverage, proteoform);
                        }
                    }
                }

                // map matches
                foreach (var theoretical in fc.MatchingFragments)
                {
                    // The stored ion type is cast to the mass spectrometry IIonType interface; an
                    // object that does not implement it raises InvalidCastException here.
                    var matchingTheoretical = new MatchedTheoreticalFragment(theoretical.Name, (TopDown.MassSpectrometry.IIonType)theoretical.IonType)
                    {
                        IonNumber = theoretical.IonNumber,
                        CleavageSiteIndex = theoretical.CleavageSiteIndex,
                        TheoreticalMass = theoretical.TheoreticalMass,
                    };

                    fragmentCoverage.AddMatchingTheoreticalFragments(new[] { matchingTheoretical });

                    // Each match becomes one entry on the theoretical fragment, carrying its mass
                    // difference in daltons and in ppm and its score.
                    foreach (var match in theoretical.Matches)
                    {
                        // The matched experimental fragment is loaded as a neutral mass summary
                        // with its own query per match and wrapped by
                        // InferredMassFromSummary.Create before being attached.
                        matchingTheoretical.CreateAndAddMatch(InferredMassFromSummary.Create(this.GetNeutralMassSummary(match.MatchingFragmentId)),
                            match.MassDifferenceDaltons,
                            match.MassDifferencePPM,
                            match.Score);
                    }
                }

                fragmentCoverages.Add(fragmentCoverage);
            }

            return fragmentCoverages;
        }

        /// <summary>
        /// The processing run id is read from the domain object, so ProcessingRun must be set. A
        /// stateless Update writes this one row immediately without cascading to child collections,
        /// and it only becomes durable after Commit.
        /// </summary>
        public void UpdateFragmentCoverage(FragmentCoverage fragmentCoverage)
        {
            var nh = FragmentCoverageNh.Wrap(fragmentCoverage, fragmentCoverage.ProcessingRun.Id);
            this.StatelessSession.Update(nh);
        }

        /// <summary>
        /// Maps a proteoform entity and every biological proteoform pair on it. The caches are
        /// optional: when they are null, as in GetProteoform, every call maps fresh objects. The
        /// proteoform is cached before its isoforms are attached, so a repeated id returns the same
        /// instance. Entries are resolved before isoforms because an isoform is mapped with its
        /// entry. Example: two pairs whose isoforms A and B belong to entry E map E once and pass
        /// it to both isoform mappings.
        /// </summary>
        private ChemicalProteoform MapProteoform(ChemicalProteoformNh nh, Dictionary<int, ChemicalProteoform> proteoformCache = null, Dictionary<int, ProteinIsoform> isoformCache = null, Dictionary<int, ProteinEntry> entryCache = null)
        {
            if (proteoformCache != null && proteoformCache.ContainsKey(nh.Id))
            {
                return proteoformCache[nh.Id];
            }
            else
            {
                // Map builds the bare proteoform; its isoform links are added by the loop below.
                var proteoform = nh.Map();

                if (proteoformCache != null)
                {
                    proteoformCache.Add(nh.Id, proteoform);
                }

                if (nh.BiologicalProteoforms != null)
                {
                    foreach (var pair in nh.BiologicalProteoforms)
                    {

                        ProteinEntry entry;
                        // Entries are keyed by the entry id reached through the pair's isoform.
                        if (entryCache != null && entryCache.ContainsKey(pair.Isoform.Entry.Id))
                        {
                            entry = entryCache[pair.Isoform.Entry.Id];
                        }
                        else
                        {
                            entry = pair.Isoform.Entry.Map();
                            if (entryCache != null) entryCache.Add(pair.Isoform.Entry.Id, entry);
                        }

                        ProteinIsoform isoform;
                        // Isoforms are keyed by isoform id; a cached isoform keeps the entry it
                        // was first mapped with.
                        if (isoformCache != null && isoformCache.ContainsKey(pair.Isoform.Id))
                        {
                            isoform = isoformCache[pair.Isoform.Id];
                        }
                        else
                        {
                            isoform = pair.Isoform.Map(entry);
                            if (isoformCache != null) isoformCache.Add(pair.Isoform.Id, isoform);
                        }

                        // Applied sequence features are converted to an IProteinFeature list,
                        // while a null collection stays null. The pair's start and end indexes and
                        // its id travel with the isoform link.
                        proteoform.AddIsoform(isoform,
                            pair.AppliedSequenceFeatures == null ? null : pair.AppliedSequenceFeatures.ToList<IProteinFeature>(),
                            pair.StartIndex, pair.EndIndex, pair.Id);
                    }
                }

                return proteoform;
            }
        }

        /// <summary>
        /// A stateless Get reads the row directly, and the mapping runs without caches, so every
        /// isoform and entry is mapped fresh for this one proteoform.
        /// </summary>
        public ChemicalProteoform GetProteoform(int proteoformId)
        {
            var nh = this.StatelessSession.Get<ChemicalProteoformNh>(proteoformId);
            return this.MapProteoform(nh);
        }

        #region Search specific queries

        /// <summary>
        /// Returns null for a null or empty id list. Otherwise it builds one row per target seen in
        /// scans of those files: the minimum probability score across its hits, and the retention
        /// time and scan index ranges of its scans. Rows are turned into TargetSummaryOld objects
        /// in database order.
        /// </summary>
        public MultipleTargetsSummary GetTargetSummary(ICollection<int> dataFileIds)
        {
            if (dataFileIds == null || dataFileIds.Count == 0)
            {
                return null;
            }

            // The WHERE on s.DataFileId discards rows where the outer joins found no scan header,
            // so a target with no scan in the listed files gives no row at all. BestScore is the
            // minimum, meaning a lower probability score counts as better. The Hit join multiplies
            // rows but does not change min or max.
            var result = this.StatelessSession.CreateSQLQuery(@"
select t.Id, 
	   t.Comment, 
	   t.Mz, 
	   min(h.ProbabilityScore) as BestScore,
	   min(s.RetentionTime) as MinRetentionTime,
       max(s.RetentionTime) as MaxRetentionTime,
	   min(s.ScanIndex) as MinScanIndex,
	   max(s.ScanIndex) as MaxScanIndex
from Target t
left outer join FragmentCoverage f on f.TargetId = t.Id
left outer join Hit h on h.FragmentCoverageId = f.Id
left outer join TargetObservedChargeStateMapping m on m.TargetId = t.Id
left outer join Spectrum sp on sp.Id = m.SpectrumId
left outer join ScanHeaderToSpectrum shs on shs.SpectrumId = sp.Id
left outer join ScanHeader s on s.Id = shs.ScanHeaderId
where s.DataFileId IN (:dataFileIds)
group by t.Id;")
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Comment", NHibernateUtil.String)
                .AddScalar("Mz", NHibernateUtil.Double)
                .AddScalar("BestScore", NHibernateUtil.Double)
                .AddScalar("MinRetentionTime", NHibernateUtil.Double)
                .AddScalar("MaxRetentionTime", NHibernateUtil.Double)
                .AddScalar("MinScanIndex", NHibernateUtil.Int32)
                .AddScalar("MaxScanIndex", NHibernateUtil.Int32)
                .SetParameterList("dataFileIds", dataFileIds)
                .List<object[]>();

            MultipleTargetsSummary summary = new MultipleTargetsSummary();
            var targets = new List<TargetSummaryOld>();

            foreach (var row in result)
            {
                // CreateTargetSummary reads the row by position, so it depends on the AddScalar
                // order above.
                targets.Add(CreateTargetSummary(row));
            }

            summary.Targets = targets;
            return summary;
        }

        /// <summary>
        /// The inner join leaves out data files that have no scan header. GetDataFilesAux starts a
        /// new DataFile each time the id changes between consecutive rows, so the rows of one file
        /// must come back next to each other.
        /// </summary>
        public IEnumerable<DataFile> GetDataFiles()
        {
            const string cmd = @"
select f.Id as DataFileId, 
f.Creator, 
f.CreationDate, 
f.Name, 
f.Description, 
f.FilePath, 
f.Status,
h.Id as ScanHeaderId,
h.ScanIndex,
h.RetentionTime,
h.DetectionType,
h.Level,
h.FragmentationMz,
h.FragmentationMethodId,
h.FragmentationEnergy
from DataFile f
inner join ScanHeader h on h.DataFileId = f.Id";
            return this.GetDataFilesAux(cmd);
        }

        public DataFile GetDataFile(int dataFileId)
        {
            // This SQL is the same as in GetDataFiles plus a filter on :dataFileId, which
            // GetDataFilesAux binds when it is given the id.
            const string cmd = @"
select f.Id as DataFileId, 
f.Creator, 
f.CreationDate, 
f.Name, 
f.Description, 
f.FilePath, 
f.Status,
h.Id as ScanHeaderId,
h.ScanIndex,
h.RetentionTime,
h.DetectionType,
h.Level,
h.FragmentationMz,
h.FragmentationMethodId,
h.FragmentationEnergy
from DataFile f
inner join ScanHeader h on h.DataFileId = f.Id
where f.Id = :dataFileId";
            // Null when the file does not exist or has no scan header, because the inner join then
            // returns no rows.
            return this.GetDataFilesAux(cmd, dataFileId).SingleOrDefault();
        }

        /// <summary>
        /// Runs a data file plus scan header query and folds its rows into DataFile objects, one
        /// per run of consecutive equal file ids. The AddScalar order fixes the positions read
        /// below: file columns at 0 to 6, header columns at 7 to 14. Example: rows (file 1, header
        /// 10), (file 1, header 11), (file 2, header 20) give file 1 with two headers, added to the
        /// list when file 2 appears, and file 2 with one header, added after the loop.
        /// </summary>
        private IEnumerable<DataFile> GetDataFilesAux(string sql, int? dataFileIdFilter = null)
        {
            var list = new List<DataFile>();
            var query = this.StatelessSession.CreateSQLQuery(sql)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("Creator", NHibernateUtil.String)
                .AddScalar("CreationDate", NHibernateUtil.DateTime)
                .AddScalar("Name", NHibernateUtil.String)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("FilePath", NHibernateUtil.String)
                .AddScalar("Status", NHibernateUtil.Enum(typeof(DataFileStatus)))
                .AddScalar("ScanHeaderId", NHibernateUtil.Int32)
                .AddScalar("ScanIndex", NHibernateUtil.Int32)
                .AddScalar("RetentionTime", NHibernateUtil.Double)
                .AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
                .AddScalar("Level", NHibernateUtil.Int32)
                .AddScalar("FragmentationMz", NHibernateUtil.Double)
                .AddScalar("FragmentationMethodId", NHibernateUtil.String)
                .AddScalar("FragmentationEnergy", NHibernateUtil.Double);

            // Only GetDataFile's SQL contains :dataFileId, so the parameter is bound only when a
            // filter value is passed.
            if (dataFileIdFilter.HasValue)
            {
                query.SetInt32("dataFileId", dataFileIdFilter.Value);
            }

            var result = query.List<object[]>();

            // The running id starts at 0, so rows of a file whose id is 0 never start a DataFile.
            // They leave dataFile null and are skipped by the null check below.
            int dataFileId = 0;
            DataFile dataFile = null;
            foreach (var row in result)
            {
                // row[0] is read through GetSafe with 0 as the fallback value passed in.
                var dfId = row[0].GetSafe(0);
                if (dataFileId != dfId)
                {
                    // The previous file is complete once a new id appears, so it is stored before
                    // the next one is created.
                    if (dataFile != null)
                    {
                        list.Add(dataFile);
                    }

                    dataFileId = dfId;
                    // Each file is created by id and then filled with the file-level columns,
                    // which are read only from its first row.
                    dataFile = DataFile.CreateDummyDataFile(dfId);
                    dataFile.Creator = Convert.ToString(row[1]);
                    dataFile.CreationDate = Convert.ToDateTime(row[2]);
                    dataFile.Name = Convert.ToString(row[3]);
                    dataFile.Description = Convert.ToString(row[4]);
                    dataFile.FilePath = Convert.ToString(row[5]);
                    dataFile.Status = (DataFileStatus)row[6].GetSafe(0);
                }

                // Scan index and retention time are read first because CreateAndAddScanHeader
                // takes them; the rest of the header is set on the returned object.
                int index = row[8].GetSafe(0);
                double retentionTime = row[9].GetSafe(0.0);

                if (dataFile != null)
                {
                    var header = dataFile.CreateAndAddScanHeader(index, retentionTime);
                    header.Id = row[7].GetSafe(0);
                    header.DetectionType = (DetectionType)row[10].GetSafe(0);
                    header.Level = row[11].GetSafe(0);
                    header.FragmentationMz = row[12].GetSafe(0.0);
                    header.FragmentationMethodId = Convert.ToString(row[13]);
                    header.FragmentationEnergy = row[14].GetSafe(0.0);
                }
            }

            // The last file is never followed by a new id, so it has to be added after the loop.
            if (dataFile != null)
            {
                list.Add(dataFile);
            }

            return list;
        }

        /// <summary>
        /// Loads every spectrum entity through the tracking session and copies its scan headers and
        /// data arrays into domain Spectrum objects.
        /// </summary>
        public IEnumerable<Spectrum> GetSpectra()
        {
            var result = this.Session.QueryOver<SpectrumNh>()
                .List();

            return this.GetSpectraAux(result);
        }

        /// <summary>
        /// The id filter gives zero or one entity; SingleOrDefault returns null for an unknown id.
        /// </summary>
        public Spectrum GetSpectrum(int spectrumId)
        {
            var result = this.Session.QueryOver<SpectrumNh>()
                .Where(t => t.Id == spectrumId)
                .List();

            return this.GetSpectraAux(result)
                .SingleOrDefault();
        }

        /// <summary>
        /// Finds spectra linked to a hit through hit, fragment coverage, target and the target's
        /// charge state mappings, with one row per spectrum and scan header. DISTINCT removes the
        /// duplicates these joins produce when a spectrum is mapped to the target more than once.
        /// The outer joins keep spectra that have no scan header.
        /// </summary>
        public IEnumerable<ISpectrumSummary> GetSpectra(int hitId)
        {
            return this.GetSpectrumSummariesHelper(this.StatelessSession.CreateSQLQuery(@"
select distinct s.Id as SpectrumId, 
s.Level, 
s.FragmentationMethodId, 
s.DetectionType,
h.Id as ScanHeaderId,
h.DataFileId,
h.ScanIndex,
h.RetentionTime,
h.FragmentationEnergy
from Spectrum s 
inner join TargetObservedChargeStateMapping map on map.SpectrumId = s.Id
inner join FragmentCoverage c on c.TargetId = map.TargetId
inner join Hit hit on hit.FragmentCoverageId = c.Id
left outer join ScanHeaderToSpectrum x on x.SpectrumId = s.Id
left outer join ScanHeader h on h.Id = x.ScanHeaderId
where hit.Id = (:hitId);")
                .AddScalar("SpectrumId", NHibernateUtil.Int32)
                .AddScalar("Level", NHibernateUtil.Int32)
                .AddScalar("FragmentationMethodId", NHibernateUtil.String)
                .AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
                .AddScalar("ScanHeaderId", NHibernateUtil.Int32)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("ScanIndex", NHibernateUtil.Int32)
                .AddScalar("RetentionTime", NHibernateUtil.Double)
                .AddScalar("FragmentationEnergy", NHibernateUtil.Double)
                .SetParameter("hitId", hitId));
        }

        /// <summary>
        /// Each entity becomes a Spectrum of the same level with its id, fragmentation method and
        /// detection type. Its scan header objects are added as they are, and each data array that
        /// is not null is wrapped in a new SpectrumDataArray with the same type, binary type, data
        /// and compression.
        /// </summary>
        private IEnumerable<Spectrum> GetSpectraAux(IEnumerable<SpectrumNh> result)
        {
            var spectra = new List<Spectrum>();

            foreach (var s in result)
            {
                var spectrum = new Spectrum(s.Level)
                {
                    Id = s.Id,
                    FragmentationMethodId = s.FragmentationMethodId,
                    DetectionType = s.DetectionType
                };

                foreach (var scanHeader in s.ScanHeaders)
                {
                    spectrum.AddScanHeader(scanHeader);
                }

                foreach (var dataArray in s.DataArrays)
                {
                    if (dataArray != null)
                    {
                        spectrum.AddDataArray(new SpectrumDataArray(dataArray.DataArrayType, dataArray.BinaryDataType, dataArray.Data, dataArray.Compression));
                    }
                }

                spectra.Add(spectrum);
            }

            return spectra;
        }

        /// <summary>
        /// Returns one summary per requested spectrum id that exists. The query has no DISTINCT, so
        /// a spectrum with several scan headers produces several rows, and the helper folds them
        /// into one summary.
        /// </summary>
        private IEnumerable<ISpectrumSummary> GetSpectrumSummaries(IEnumerable<int> spectraIds)
        {
            return this.GetSpectrumSummariesHelper(this.StatelessSession.CreateSQLQuery(@"
select s.Id as SpectrumId, 
s.Level, 
s.FragmentationMethodId, 
s.DetectionType,
h.Id as ScanHeaderId,
h.DataFileId,
h.ScanIndex,
h.RetentionTime,
h.FragmentationEnergy
from Spectrum s 
left outer join ScanHeaderToSpectrum map on map.SpectrumId = s.Id
left outer join ScanHeader h on h.Id = map.ScanHeaderId
where s.Id in (:spectraIds);")
                .AddScalar("SpectrumId", NHibernateUtil.Int32)
                .AddScalar("Level", NHibernateUtil.Int32)
                .AddScalar("FragmentationMethodId", NHibernateUtil.String)
                .AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
                .AddScalar("ScanHeaderId", NHibernateUtil.Int32)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("ScanIndex", NHibernateUtil.Int32)
                .AddScalar("RetentionTime", NHibernateUtil.Double)
                .AddScalar("FragmentationEnergy", NHibernateUtil.Double)
                .SetParameterList("spectraIds", spectraIds));
        }

        /// <summary>
        /// Preloads summaries for every spectrum mapped to any target. GetTargets uses these so
        /// that target mapping does not query spectra one at a time.
        /// </summary>
        private IEnumerable<ISpectrumSummary> GetSpectrumSummariesWithTargets()
        {

            return this.GetSpectrumSummariesHelper(this.StatelessSession.CreateSQLQuery(@"
select distinct s.Id as SpectrumId, 
s.Level, 
s.FragmentationMethodId, 
s.DetectionType,
h.Id as ScanHeaderId,
h.DataFileId,
h.ScanIndex,
h.RetentionTime,
h.FragmentationEnergy
from Spectrum s 
inner join TargetObservedChargeStateMapping map on map.SpectrumId = s.Id
inner join Target t on t.Id = map.TargetId
left outer join ScanHeaderToSpectrum x on x.SpectrumId = s.Id
left outer join ScanHeader h on h.Id = x.ScanHeaderId;")
                .AddScalar("SpectrumId", NHibernateUtil.Int32)
                .AddScalar("Level", NHibernateUtil.Int32)
                .AddScalar("FragmentationMethodId", NHibernateUtil.String)
                .AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
                .AddScalar("ScanHeaderId", NHibernateUtil.Int32)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("ScanIndex", NHibernateUtil.Int32)
                .AddScalar("RetentionTime", NHibernateUtil.Double)
                .AddScalar("FragmentationEnergy", NHibernateUtil.Double));
        }

        /// <summary>
        /// Same as GetSpectrumSummariesWithTargets, limited to the given target ids; used for a
        /// single page of targets.
        /// </summary>
        private IEnumerable<ISpectrumSummary> GetSpectrumSummariesForTargets(IEnumerable<int> targetIds)
        {
            return this.GetSpectrumSummariesHelper(this.StatelessSession.CreateSQLQuery(@"
select distinct s.Id as SpectrumId, 
s.Level, 
s.FragmentationMethodId, 
s.DetectionType,
h.Id as ScanHeaderId,
h.DataFileId,
h.ScanIndex,
h.RetentionTime,
h.FragmentationEnergy
from Spectrum s 
inner join TargetObservedChargeStateMapping map on map.SpectrumId = s.Id
inner join Target t on t.Id = map.TargetId
left outer join ScanHeaderToSpectrum x on x.SpectrumId = s.Id
left outer join ScanHeader h on h.Id = x.ScanHeaderId
where t.Id in (:targetIds);")
                .AddScalar("SpectrumId", NHibernateUtil.Int32)
                .AddScalar("Level", NHibernateUtil.Int32)
                .AddScalar("FragmentationMethodId", NHibernateUtil.String)
                .AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
                .AddScalar("ScanHeaderId", NHibernateUtil.Int32)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("ScanIndex", NHibernateUtil.Int32)
                .AddScalar("RetentionTime", NHibernateUtil.Double)
                .AddScalar("FragmentationEnergy", NHibernateUtil.Double)
                .SetParameterList("targetIds", targetIds));
        }

        /// <summary>
        /// Preloads summaries for every spectrum that has a charge state observation on an existing
        /// neutral mass, for use by GetNeutralMasses.
        /// </summary>
        private IEnumerable<ISpectrumSummary> GetSpectrumSummariesWithNeutralMasses()
        {
            return this.GetSpectrumSummariesHelper(this.StatelessSession.CreateSQLQuery(@"
select distinct s.Id as SpectrumId, 
s.Level, 
s.FragmentationMethodId, 
s.DetectionType,
h.Id as ScanHeaderId,
h.DataFileId,
h.ScanIndex,
h.RetentionTime,
h.FragmentationEnergy
from Spectrum s 
inner join ChargeStateObservation o on o.SpectrumId = s.Id
inner join NeutralMass n on n.Id = o.NeutralMassId
left outer join ScanHeaderToSpectrum x on x.SpectrumId = s.Id
left outer join ScanHeader h on h.Id = x.ScanHeaderId;")
                .AddScalar("SpectrumId", NHibernateUtil.Int32)
                .AddScalar("Level", NHibernateUtil.Int32)
                .AddScalar("FragmentationMethodId", NHibernateUtil.String)
                .AddScalar("DetectionType", NHibernateUtil.Enum(typeof(DetectionType)))
                .AddScalar("ScanHeaderId", NHibernateUtil.Int32)
                .AddScalar("DataFileId", NHibernateUtil.Int32)
                .AddScalar("ScanIndex", NHibernateUtil.Int32)
                .AddScalar("RetentionTime", NHibernateUtil.Double)
                .AddScalar("FragmentationEnergy", NHibernateUtil.Double));
        }

        /// <summary>
        /// Maps rows to SpectrumScanHeaderBean by alias, then folds consecutive rows with the same
        /// SpectrumId into one summary, adding one scan header summary per row. Example: rows (5,
        /// header 1), (5, header 2), (6, header 3) give spectrum 5 with two headers and spectrum 6
        /// with one. The queries have no ORDER BY, so a spectrum whose rows are not adjacent comes
        /// out as more than one summary; dictionary-building callers keep only the first.
        /// </summary>
        private IEnumerable<ISpectrumSummary> GetSpectrumSummariesHelper(IQuery sqlQuery)
        {
            var summaries = new List<ISpectrumSummary>();
            
            ISpectrumSummary currentSummary = null;
            var result = sqlQuery.SetResultTransformer(Transformers.AliasToBean(typeof(SpectrumScanHeaderBean)))
                  .List<SpectrumScanHeaderBean>();

            foreach (var bean in result)
            {
                if (currentSummary == null || currentSummary.Id != bean.SpectrumId)
                {
                    // create a new spectrum
                    currentSummary = new SpectrumSummary
                    {
                        Id = bean.SpectrumId,
                        Level = bean.Level,
                        FragmentationMethodId = bean.FragmentationMethodId,
                        DetectionType = bean.DetectionType
                    };

                    summaries.Add(currentSummary);
                }

                // Rows whose DataFileId is 0, such as a spectrum with no scan header from the
                // outer join, add no header, so the summary keeps an empty header list.
                if (bean.DataFileId != 0)
                {
                    // The header's DetectionType is taken from the spectrum column, because none
                    // of the queries select a detection type for the scan header.
                    currentSummary.ScanHeaders.Add(new ScanHeaderSummary
                    {
                        Id = bean.ScanHeaderId,
                        DataFileId = bean.DataFileId,
                        FragmentationEnergy = bean.FragmentationEnergy,
                        ScanIndex = bean.ScanIndex,
                        RetentionTime = bean.RetentionTime,
                        DetectionType = bean.DetectionType
                    });
                }
            }

            return summaries;
        }

        /// <summary>
        /// Null when the spectrum id does not exist.
        /// </summary>
        private ISpectrumSummary GetSpectrumSummary(int spectrumId)
        {
            return this.GetSpectrumSummaries(new int[] { spectrumId }).SingleOrDefault();
        }

        /// <summary>
        /// Reads through the stateless session, and an empty result returns null before any
        /// mapping. The empty dictionary makes GetNeutralMassesAux load each spectrum summary on
        /// demand, once per distinct spectrum.
        /// </summary>
        public NeutralMass GetNeutralMass(int neutralMassId)
        {
            var result = this.StatelessSession.QueryOver<NeutralMassNh>()
                .Where(h => h.Id == neutralMassId)
                .List();

            if (result == null || result.Count == 0)
            {
                return null;
            }

            return this.GetNeutralMassesAux(result, new Dictionary<int, ISpectrumSummary>())
                .SingleOrDefault();
        }

        public IEnumerable<NeutralMass> GetNeutralMasses()
        {
            // Loads every neutral mass entity through the tracking session.
            var result = this.Session.QueryOver<NeutralMassNh>()
                .List();

            // All summaries needed for any neutral mass are loaded in one query up front. A
            // duplicate id is skipped, so the first summary for it wins.
            Dictionary<int, ISpectrumSummary> summaries = new Dictionary<int, ISpectrumSummary>();
            foreach (var summary in this.GetSpectrumSummariesWithNeutralMasses())
            {
                if (!summaries.ContainsKey(summary.Id))
                    summaries.Add(summary.Id, summary);
            }

            return this.GetNeutralMassesAux(result, summaries);
        }

        /// <summary>
        /// Loads the requested masses, then the spectrum summaries of all their observations in a
        /// single query before mapping.
        /// </summary>
        public IEnumerable<NeutralMass> GetNeutralMasses(ICollection<int> neutralMassIds)
        {
            var result = this.Session.QueryOver<NeutralMassNh>()
                .AndRestrictionOn(x => x.Id)
                .IsIn(neutralMassIds.ToArray())
                .List();

            // The HashSet makes each spectrum id appear once in the IN list, even when several
            // observations share a spectrum.
            var spectrumIds = new HashSet<int>(result
                .SelectMany(x => x.ChargeStateObservations)
                .Select(x => x.SpectrumId));
            var summaries = this.GetSpectrumSummaries(spectrumIds.ToList()).ToDictionary(x => x.Id);

            return this.GetNeutralMassesAux(result, summaries);
        }

        /// <summary>
        /// Queries the domain NeutralMass type on the tracking session and joins its ProcessingRun
        /// through an alias. The run variable is only an alias placeholder for the lambda
        /// expressions and is never given a value; the filter keeps masses whose run's
        /// ProcessingType equals the argument.
        /// </summary>
        public IEnumerable<NeutralMass> GetNeutralMassesCreatedByProcess(string processType)
        {
            ProcessingRun run = null;
            return this.Session.QueryOver<NeutralMass>()
                .JoinAlias(h => h.ProcessingRun, () => run)
                .Where(() => run.ProcessingType == processType)
                .List();
        }

        /// <summary>
        /// Builds a NeutralMass from each entity's mass, intensity and id, then one charge state
        /// observation per stored observation, attached to that observation's spectrum summary. The
        /// dictionary passed in is filled as it goes, so the caller's dictionary grows and a
        /// spectrum shared by several masses is loaded only once. Example: masses A and B both
        /// observed in spectrum 5 with an empty dictionary trigger a single GetSpectrumSummary(5).
        /// </summary>
        private IEnumerable<NeutralMass> GetNeutralMassesAux(IEnumerable<NeutralMassNh> result, Dictionary<int, ISpectrumSummary> spectrumSummaries)
        {
            var neutralMasses = new List<NeutralMass>();

            foreach (var neutralMass in result)
            {
                var mass = new NeutralMass(neutralMass.Mass, neutralMass.Intensity, neutralMass.Id)
                {
                    MassType = neutralMass.MassType,
                    Score = neutralMass.Score
                };

                foreach (var charge in neutralMass.ChargeStateObservations)
                {
                    ISpectrumSummary summary;
                    // A spectrum id missing from the preloaded summaries is fetched by itself and
                    // added to the cache; a null summary is cached too.
                    if (spectrumSummaries.ContainsKey(charge.SpectrumId))
                    {
                        summary = spectrumSummaries[charge.SpectrumId];
                    }
                    else
                    {
                        summary = this.GetSpectrumSummary(charge.SpectrumId);
                        spectrumSummaries.Add(charge.SpectrumId, summary);
                    }

                    // The observation is created on the mass with its spectrum summary first, and
                    // the stored fields are copied onto it afterwards.
                    var observation = mass.CreateAndAddChargeStateObservation(summary);
                    observation.Id = charge.Id;
                    observation.Mz = charge.Mz;
                    observation.Charge = charge.Charge;
                    observation.Score = charge.Score;
                    observation.Intensity = charge.Intensity;
                    observation.MassType = charge.MassType;
                }

                neutralMasses.Add(mass);
            }

            return neutralMasses;
        }

        /// <summary>
        /// Null when the neutral mass does not exist.
        /// </summary>
        private INeutralMassSummary GetNeutralMassSummary(int neutralMassId)
        {
            return this.GetNeutralMassSummary(new int[] { neutralMassId }).SingleOrDefault();
        }

        /// <summary>
        /// string.Format with no arguments and no braces returns the text unchanged. AliasToBean
        /// fills NeutralMass through properties named like the column aliases Id, Score, Intensity,
        /// Mass and MassType, so renaming an alias or a property breaks the mapping.
        /// </summary>
        private IEnumerable<INeutralMassSummary> GetNeutralMassSummary(IEnumerable<int> neutralMassIds)
        {
            string cmd = string.Format(@"select n.Id, n.Score, n.Intensity, n.Mass, n.MassType from NeutralMass n where n.Id in (:neutralMassIds);");
            return this.StatelessSession.CreateSQLQuery(cmd)
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Score", NHibernateUtil.Double)
                .AddScalar("Intensity", NHibernateUtil.Double)
                .AddScalar("Mass", NHibernateUtil.Double)
                .AddScalar("MassType", NHibernateUtil.Enum(typeof(MassType)))
                .SetParameterList("neutralMassIds", neutralMassIds)
                .SetResultTransformer(Transformers.AliasToBean<NeutralMass>())
                .List<NeutralMass>();
        }

        private IEnumerable<INeutralMassSummary> GetNeutralMassSummariesForTargets(IEnumerable<int> targetIds)
        {
            // The query has no DISTINCT, so a neutral mass mapped to several targets or spectra
            // appears once per mapping row; GetTargets skips the repeats.
            string cmd = string.Format(@"select n.Id, n.Score, n.Intensity, n.Mass, n.MassType 
from NeutralMass n
inner join TargetObservedChargeStateMapping map on map.NeutralMassId = n.Id
inner join Target t on t.Id = map.TargetId
where t.Id in (:targetIds);");
            return this.StatelessSession.CreateSQLQuery(cmd)
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Score", NHibernateUtil.Double)
                .AddScalar("Intensity", NHibernateUtil.Double)
                .AddScalar("Mass", NHibernateUtil.Double)
                .AddScalar("MassType", NHibernateUtil.Enum(typeof(MassType)))
                .SetParameterList("targetIds", targetIds)
                .SetResultTransformer(Transformers.AliasToBean<NeutralMass>())
                .List<NeutralMass>();
        }

        private IEnumerable<INeutralMassSummary> GetNeutralMassSummariesWithTargets()
        {
            // Preloads every neutral mass that is mapped to a target, for the GetTargets overload
            // that takes no arguments.
            string cmd = string.Format(@"select n.Id, n.Score, n.Intensity, n.Mass, n.MassType 
from NeutralMass n
inner join TargetObservedChargeStateMapping map on map.NeutralMassId = n.Id
inner join Target t on t.Id = map.TargetId;");
            return this.StatelessSession.CreateSQLQuery(cmd)
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Score", NHibernateUtil.Double)
                .AddScalar("Intensity", NHibernateUtil.Double)
                .AddScalar("Mass", NHibernateUtil.Double)
                .AddScalar("MassType", NHibernateUtil.Enum(typeof(MassType)))
                .SetResultTransformer(Transformers.AliasToBean<NeutralMass>())
                .List<NeutralMass>();
        }

        /// <summary>
        /// Counts every neutral mass row; true as soon as at least one row exists.
        /// </summary>
        public bool ContainsNeutralMasses()
        {
            return this.Session.QueryOver<NeutralMassNh>()
                .RowCount() > 0;
        }

        /// <summary>
        /// Counts every charge state observation row; true as soon as at least one row exists.
        /// </summary>
        public bool ContainsChargeStateObservations()
        {
            return this.Session.QueryOver<ChargeStateObservationNh>()
                .RowCount() > 0;
        }

        /// <summary>
        /// Fresh empty caches make GetTargetsAux load each spectrum and neutral mass summary one by
        /// one, once per distinct id.
        /// </summary>
        public Target GetTarget(int targetId)
        {
            var result = this.Session.QueryOver<TargetNh>()
                .Where(h => h.Id == targetId)
                .List();

            return this.GetTargetsAux(result, new Dictionary<int, INeutralMassSummary>(), new Dictionary<int, ISpectrumSummary>())
                .SingleOrDefault();
        }

        /// <summary>
        /// Loads the requested targets with one IN query; summaries are loaded lazily by
        /// GetTargetsAux without preloading.
        /// </summary>
        public IEnumerable<Target> GetTargets(int[] targetIds)
        {
            var result = this.Session.QueryOver<TargetNh>()
                .AndRestrictionOn(x => x.Id)
                .IsIn(targetIds)
                .List();

            return this.GetTargetsAux(result, new Dictionary<int, INeutralMassSummary>(), new Dictionary<int, ISpectrumSummary>());
        }

        public IEnumerable<Target> GetTargetsForDataFile(int dataFileId, bool includeScanData)
        {
            return new List<Target>();
        }

        /// <summary>
        /// Loads every target, then preloads every target-linked neutral mass and spectrum summary
        /// with two queries, so GetTargetsAux finds them in the dictionaries instead of running one
        /// query per mapping. A duplicate id keeps its first summary.
        /// </summary>
        public IEnumerable<Target> GetTargets()
        {
            var result = this.Session.QueryOver<TargetNh>()
                .List();
            var neutralMassSummaries = new Dictionary<int, INeutralMassSummary>();
            foreach (var summary in this.GetNeutralMassSummariesWithTargets())
            {
                if (!neutralMassSummaries.ContainsKey(summary.Id))
                    neutralMassSummaries.Add(summary.Id, summary);
            }
            var spectrumSummaries = new Dictionary<int, ISpectrumSummary>();
            foreach (var summary in this.GetSpectrumSummariesWithTargets())
            {
                if (!spectrumSummaries.ContainsKey(summary.Id))
                    spectrumSummaries.Add(summary.Id, summary);
            }

            return this.GetTargetsAux(result, neutralMassSummaries, spectrumSummaries);
        }
        
        /// <summary>
        /// Pages through targets with Skip and Take and preloads summaries only for the ids on the
        /// page. Example: skip 100 and take 50 give at most 50 targets plus two IN queries over
        /// their ids. The Count checks keep an empty page from running the IN queries with an empty
        /// list.
        /// </summary>
        public IEnumerable<Target> GetTargets(int skip, int take)
        {
            var result = this.Session.QueryOver<TargetNh>().Skip(skip).Take(take).List();
            var ids = new List<int>(result.Select(x => x.Id));
            var neutralMassSummaries = new Dictionary<int, INeutralMassSummary>();
            if (ids.Count > 0)
            {
                foreach (var summary in this.GetNeutralMassSummariesForTargets(ids))
                {
                    if (!neutralMassSummaries.ContainsKey(summary.Id))
                        neutralMassSummaries.Add(summary.Id, summary);
                }
            }
            var spectrumSummaries = new Dictionary<int, ISpectrumSummary>();
            if (ids.Count > 0)
            {
                foreach (var summary in this.GetSpectrumSummariesForTargets(ids))
                {
                    if (!spectrumSummaries.ContainsKey(summary.Id))
                        spectrumSummaries.Add(summary.Id, summary);
                }
            }

            return this.GetTargetsAux(result, neutralMassSummaries, spectrumSummaries);

        }

        /// <summary>
        /// The processing run id is read from the target, so ProcessingRun must be set. Only the
        /// target row is updated, and it becomes durable after Commit.
        /// </summary>
        public void UpdateTarget(Target target)
        {
            var nh = TargetNh.Wrap(target, target.ProcessingRun.Id);
            this.StatelessSession.Update(nh);
        }

        /// <summary>
        /// Builds each Target from id and m/z, with its comment and a ProcessingRun stub holding
        /// only the id. Each stored mapping becomes a target mapping with the spectrum summary and,
        /// when the mapping has a NeutralMassId, the neutral mass summary; the third argument is
        /// always null. Both dictionaries are filled as it goes, so anything the caller did not
        /// preload is queried once per distinct id and then reused.
        /// </summary>
        private IEnumerable<Target> GetTargetsAux(IEnumerable<TargetNh> result, Dictionary<int, INeutralMassSummary> neutralMassSummaries, Dictionary<int, ISpectrumSummary> spectrumSummaries)
        {
            List<Target> targets = new List<Target>();

            foreach (var t in result)
            {
                Target target = Target.CreateDummyTarget(t.Id, t.Mz);
                target.Comment = t.Comment;
                target.ProcessingRun = new ProcessingRun
                {
                    Id = t.ProcessingRunId,
                };

                foreach (var mapping in t.Mappings)
                {
                    ISpectrumSummary summary;
                    INeutralMassSummary neutralMassSummary = null;
                    // A spectrum not in the cache is loaded by itself and cached; null is cached
                    // when the id has no row.
                    if (spectrumSummaries.ContainsKey(mapping.SpectrumId))
                    {
                        summary = spectrumSummaries[mapping.SpectrumId];
                    }
                    else
                    {
                        summary = this.GetSpectrumSummary(mapping.SpectrumId);
                        spectrumSummaries.Add(mapping.SpectrumId, summary);
                    }

                    // A mapping without a neutral mass keeps neutralMassSummary null.
                    if (mapping.NeutralMassId.HasValue)
                    {
                        if (neutralMassSummaries.ContainsKey(mapping.NeutralMassId.Value))
                        {
                            neutralMassSummary = neutralMassSummaries[mapping.NeutralMassId.Value];
                        }
                        else
                        {
                            neutralMassSummary = this.GetNeutralMassSummary(mapping.NeutralMassId.Value);
                            neutralMassSummaries.Add(mapping.NeutralMassId.Value, neutralMassSummary);
                        }
                    }

                    target.CreateAndAddMapping(summary, neutralMassSummary, null);
                }

                targets.Add(target);
            }

            return targets;
        }

        /// <summary>
        /// Returns a TargetSummary, which is handed back as a Target, filled by AliasToBean from
        /// the aliases Id, Comment, Mz and FragmentsCount. FragmentsCount counts mapping rows whose
        /// spectrum has level 2. The inner joins mean a target with no such spectrum gives no row,
        /// and UniqueResult then returns null.
        /// </summary>
        private Target GetTargetSummary(int targetId)
        {
            return this.StatelessSession.CreateSQLQuery(@"
            select t.Id, t.Comment, t.Mz, count(*) as FragmentsCount
from Target t 
inner join TargetObservedChargeStateMapping map on map.TargetId = t.Id
inner join Spectrum s on s.Id = map.SpectrumId AND s.Level = 2
where t.Id =  :targetId
group by t.Id, t.Comment, t.Mz;")
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Comment", NHibernateUtil.String)
                .AddScalar("Mz", NHibernateUtil.Double)
                .AddScalar("FragmentsCount", NHibernateUtil.Int32)
                .SetInt32("targetId", targetId)
                .SetResultTransformer(Transformers.AliasToBean<TargetSummary>())
                .UniqueResult<TargetSummary>();
        }

        /// <summary>
        /// Reads the row by position in GetTargetSummary's AddScalar order. The direct casts rely
        /// on those declared scalar types, and aggregates that are null because a target had no
        /// hits or scans stay null.
        /// </summary>
        private TargetSummaryOld CreateTargetSummary(object[] row)
        {
            TargetSummaryOld obj = new TargetSummaryOld
            {
                Id = (int)row[0],
                Comment = (string)row[1],
                Mz = (double)row[2],
                BestScore = row[3] != null ? (double?)row[3] : null,
                MinRetentionTime = row[4] != null ? (double?)row[4] : null,
                MaxRetentionTime = row[5] != null ? (double?)row[5] : null,
                MinScanIndex = row[6] != null ? (int?)row[6] : null,
                MaxScanIndex = row[7] != null ? (int?)row[7] : null
            };

            return obj;
        }

        /// <summary>
        /// SUM over no matching rows gives NULL, so each missing sum becomes 0 or 0.0; Convert
        /// handles whichever numeric type the driver returns.
        /// </summary>
        private DecoyAggregates CreateDecoyAggregates(object[] row)
        {
            return new DecoyAggregates(row[0] == null ? 0 : Convert.ToInt32(row[0]), 
                row[1] == null ? 0.0 : Convert.ToDouble(row[1]), 
                row[2] == null ? 0.0 : Convert.ToDouble(row[2]));
        }

        /// <summary>
        /// Returns null for a null or empty id list. Otherwise it gives one row per protein entry
        /// with hits in those files that pass the filters, holding the lowest probability score,
        /// the highest CScore and the entry's global q-value from QualitativeResult at aggregation
        /// level 3. An entry without such a result gets a q-value of 1. Rows are sorted by
        /// ascending q-value.
        /// </summary>
        public SearchResultSummary GetResultSummary(ICollection<int> dataFileIds, QueryFilters filters)
        {
            if (dataFileIds == null || dataFileIds.Count == 0)
            {
                return null;
            }

            // The "h." prefix points the filter conditions at the Hit alias used in the query.
            IEnumerable<string> where = this.GetAdditionalWhere(filters, "h.");

            // {0} becomes "h.ProbabilityScore <= :maximumProbabilityScore AND h.ParsimonyScore >=
            // :minimumHitParsimonyScore", so both named parameters must be bound below.
            string queryString = string.Format(@"
select e.Id,
  e.AccessionNumber as Accession, 
  e.UniprotId, 
  e.Description as Description, 
  min(ProbabilityScore) as BestProbabilityScore,
  max(CScore) as BestCScore,
  ifnull(r.GlobalQvalue,1) as GlobalQValue
from Hit h
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
inner join BiologicalProteoform pair on pair.ChemicalProteoformId = p.Id
inner join Isoform i on i.id = pair.IsoformId
inner join Entry e on e.Id = i.EntryId
inner join FragmentCoverage c on c.Id = h.FragmentCoverageId
inner join Target t on t.Id = c.TargetId
inner join ProcessingRun run on run.Id = t.ProcessingRunId
inner join ProcessingRunDataFileMapping map on map.ProcessingRunId = run.Id
left outer join QualitativeResult r on r.ExternalId = e.Id AND r.AggregationLevel = 3
where map.DataFileId IN (:dataFileIds) AND {0}
group by e.Id
order by GlobalQvalue;", string.Join(" AND ", where));

            // AliasToBean fills ProteinEntryResultInfo from the column aliases, so each alias must
            // match a property name.
            var result = this.StatelessSession.CreateSQLQuery(queryString)
                .AddScalar("Id", NHibernateUtil.Int32)
                .AddScalar("Accession", NHibernateUtil.String)
                .AddScalar("UniprotId", NHibernateUtil.String)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("BestProbabilityScore", NHibernateUtil.Double)
                .AddScalar("BestCScore", NHibernateUtil.Double)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .SetParameterList("dataFileIds", dataFileIds)
                .SetParameter("maximumProbabilityScore", filters.MaximumProbabilityScore)
                .SetParameter("minimumHitParsimonyScore", filters.MinimumHitParsimonyScore)
                .SetResultTransformer(Transformers.AliasToBean<ProteinEntryResultInfo>())
                .List<ProteinEntryResultInfo>();

            return new SearchResultSummary(result);
        }

        /// <summary>
        /// Works like GetResultSummary one level down. For one protein entry it lists each isoform
        /// with filtered hits in the files, its lowest probability score, its highest CScore and
        /// its global q-value from aggregation level 2, defaulting to 1. Rows are sorted by
        /// q-value. Null is returned for a null or empty id list.
        /// </summary>
        public IEnumerable<IsoformResultInfo> GetIsoformResultSummary(ICollection<int> dataFileIds, int proteinEntryId, QueryFilters filters)
        {
            if (dataFileIds == null || dataFileIds.Count == 0)
            {
                return null;
            }

            IEnumerable<string> where = this.GetAdditionalWhere(filters, "h.");

            string queryString = string.Format(@"
select i.Id as IsoformId,
  i.AccessionNumber,
  i.Sequence,
  min(h.ProbabilityScore) as BestProbabilityScore,
  max(h.CScore) as BestCScore,
  ifnull(r.GlobalQvalue,1) as GlobalQValue,
  i.Description,
  i.EntryId
from Isoform i
left outer join QualitativeResult r on r.ExternalId = i.Id AND r.AggregationLevel = 2
inner join BiologicalProteoform p on p.IsoformId = i.Id
inner join Hit h on h.ChemicalProteoformId = p.ChemicalProteoformId
inner join FragmentCoverage c on c.Id = h.FragmentCoverageId
inner join Target t on t.Id = c.TargetId
inner join ProcessingRun run on run.Id = t.ProcessingRunId
inner join ProcessingRunDataFileMapping map on map.ProcessingRunId = run.Id
where i.EntryId = :proteinEntryId 
  and map.DataFileId IN (:dataFileIds) 
  and {0}
group by i.Id
order by GlobalQvalue", string.Join(" AND ", where));

            // AliasToBean matches values by alias name, so the AddScalar order only fixes types
            // and need not follow the SELECT order.
            var result = this.StatelessSession.CreateSQLQuery(queryString)
                .AddScalar("IsoformId", NHibernateUtil.Int32)
                .AddScalar("AccessionNumber", NHibernateUtil.String)
                .AddScalar("Sequence", NHibernateUtil.String)
                .AddScalar("BestProbabilityScore", NHibernateUtil.Double)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .AddScalar("BestCScore", NHibernateUtil.Double)
                .AddScalar("Description", NHibernateUtil.String)
                .AddScalar("EntryId", NHibernateUtil.Int32)
                .SetParameterList("dataFileIds", dataFileIds)
                .SetInt32("proteinEntryId", proteinEntryId)
                .SetParameter("maximumProbabilityScore", filters.MaximumProbabilityScore)
                .SetParameter("minimumHitParsimonyScore", filters.MinimumHitParsimonyScore)
                .SetResultTransformer(Transformers.AliasToBean<IsoformResultInfo>())
                .List<IsoformResultInfo>();

            return result;
        }

        /// <summary>
        /// For one isoform, picks the best hit per chemical proteoform within the files and
        /// filters. Subquery x finds each proteoform's lowest probability score and highest CScore.
        /// The outer query joins back to the hits and keeps those equal to the chosen best,
        /// probability score or CScore depending on useCScore. Example: proteoform 9 with hits
        /// scored 0.01 and 0.2 keeps only the 0.01 hit. A tie keeps every tied hit, because
        /// DISTINCT removes only identical rows. Null is returned for a null or empty id list.
        /// </summary>
        public IEnumerable<ProteoformResultInfo> GetProteoformResultSummary(ICollection<int> dataFileIds, int isoformId, QueryFilters filters, bool useCScore)
        {
            if (dataFileIds == null || dataFileIds.Count == 0)
            {
                return null;
            }

            IEnumerable<string> where = this.GetAdditionalWhere(filters, "h.");
            // With useCScore the best hit is the one matching the highest CScore, and results are
            // sorted by CScore descending instead of by probability score ascending.
            string bestScoreMatchString = (useCScore == false) ? "h.ProbabilityScore = x.BestProbabilityScore" : "h.CScore = x.BestCScore";
            string orderByString = (useCScore == false) ? "x.BestProbabilityScore" : "x.BestCScore desc";

            // {0} appears twice, so the filters apply both inside the aggregate and to the hits
            // joined back, keeping a filtered-out hit from tying with the best. The q-value comes
            // from aggregation level 1, keyed by the biological proteoform pair id.
            string queryString = string.Format(@"
            select distinct x.Id as ProteoformId, 
                   x.BestProbabilityScore, 
                   x.BestCScore, 
                   t.Id as TargetId, 
                   c.MatchingPrecursorId, 
                   pair.StartIndex, 
                   pair.EndIndex, 
                   p.Sequence, 
                   p.ModificationHash as HashCode, 
                   p.NTerminalModificationId, 
                   p.CTerminalModificationId, 
                   h.Id as HitId,
                   c.Id as FragmentCoverageId,
                   ifnull(r.GlobalQvalue,1) as GlobalQValue
            from (
            	select p.ChemicalProteoformId as Id, 
                       min(h.ProbabilityScore) as BestProbabilityScore,
                       max(h.CScore) as BestCScore
            	from BiologicalProteoform p
            	inner join Hit h on h.ChemicalProteoformId = p.ChemicalProteoformId
                inner join FragmentCoverage c on c.Id = h.FragmentCoverageId
                inner join Target t on t.Id = c.TargetId
                inner join ProcessingRun run on run.Id = t.ProcessingRunId
                inner join ProcessingRunDataFileMapping map on map.ProcessingRunId = run.Id
            	where p.IsoformId = :isoformId 
                  and map.DataFileId IN (:dataFileIds) 
                  and {0}
            	group by p.ChemicalProteoformId
            ) as x
            inner join BiologicalProteoform pair on pair.ChemicalProteoformId = x.Id AND pair.IsoformId = :isoformId 
            left outer join QualitativeResult r on r.ExternalId = pair.Id AND r.AggregationLevel = 1
            inner join ChemicalProteoform p on p.Id = x.Id
            inner join Hit h on h.ChemicalProteoformId = x.Id and {1} and {0}
            inner join FragmentCoverage c on c.Id = h.FragmentCoverageId
            inner join Target t on t.Id = c.TargetId
            inner join ProcessingRun run on run.Id = t.ProcessingRunId
            inner join ProcessingRunDataFileMapping map on map.ProcessingRunId = run.Id
            where map.DataFileId IN (:dataFileIds)
            order by {2}", string.Join(" AND ", where),
                         bestScoreMatchString,
                         orderByString);

            // The aliases TargetId, MatchingPrecursorId and others have to match
            // ProteoformResultInfo property names for AliasToBean.
            var result = this.StatelessSession.CreateSQLQuery(queryString)
                .AddScalar("ProteoformId", NHibernateUtil.Int32)
                .AddScalar("BestProbabilityScore", NHibernateUtil.Double)
                .AddScalar("GlobalQValue", NHibernateUtil.Double)
                .AddScalar("BestCScore", NHibernateUtil.Double)
                .AddScalar("TargetId", NHibernateUtil.Int32)
                .AddScalar("MatchingPrecursorId", NHibernateUtil.Int32)
                .AddScalar("StartIndex", NHibernateUtil.Int32)
                .AddScalar("EndIndex", NHibernateUtil.Int32)
                .AddScalar("Sequence", NHibernateUtil.String)
                .AddScalar("HashCode", NHibernateUtil.String)
                .AddScalar("NTerminalModificationId", NHibernateUtil.Int32)
                .AddScalar("CTerminalModificationId", NHibernateUtil.Int32)
                .AddScalar("HitId", NHibernateUtil.Int32)
                .AddScalar("FragmentCoverageId", NHibernateUtil.Int32)
                .SetParameterList("dataFileIds", dataFileIds)
                .SetInt32("isoformId", isoformId)
                .SetParameter("maximumProbabilityScore", filters.MaximumProbabilityScore)
                .SetParameter("minimumHitParsimonyScore", filters.MinimumHitParsimonyScore)
                .SetResultTransformer(Transformers.AliasToBean<ProteoformResultInfo>())
                .List<ProteoformResultInfo>();

            // Each row then loads its full fragment coverage, several queries per row, to add mass
            // details. Single requires the mapped coverage to hold exactly one hit with a
            // proteoform and throws otherwise. The theoretical mass is the observed precursor mass
            // plus the hit's mass difference: observed 10000.5 with a difference of -0.3 gives
            // 10000.2.
            foreach (var proteoform in result)
            {
                var fc = this.GetFragmentCoverage(proteoform.FragmentCoverageId);
                var hit = fc.Hits.Single();

                if (fc.MatchingPrecursor != null)
                {
                    proteoform.ObservedMonoisotopicMass = fc.MatchingPrecursor.Mass;
                    proteoform.TheoreticalMonoisotopicMass = fc.MatchingPrecursor.Mass + hit.MassDifferenceDaltons;
                }

                proteoform.MassDifferenceDaltons = hit.MassDifferenceDaltons;
                // Without a matching precursor both masses stay at their defaults, and
                // HasPrecursor tells callers to ignore them.
                proteoform.HasPrecursor = fc.MatchingPrecursor != null;
            }

            return result;
        }

        /// <summary>
        /// Returns conditions that contain named parameters rather than values. Callers bind
        /// :maximumProbabilityScore and :minimumHitParsimonyScore from the filters themselves.
        /// </summary>
        private IEnumerable<string> GetAdditionalWhere(QueryFilters filters, string prefix)
        {
            var queryWhere = new List<string>();
            queryWhere.Add(string.Format("{0}ProbabilityScore <= :maximumProbabilityScore", prefix));
            queryWhere.Add(string.Format("{0}ParsimonyScore >= :minimumHitParsimonyScore", prefix));
            return queryWhere;
        }

        /// <summary>
        /// Lists precursor mass and probability score for every hit whose data file belongs to the
        /// project level, sorted by mass. Negative infinity for maxScoreAllowed means no score
        /// filter; any other value keeps only hits scoring strictly below it.
        /// </summary>
        public ICollection<MassScorePair> GetObservedMz(int projectLevelId, double maxScoreAllowed)
        {
            bool filterByScore = !double.IsNegativeInfinity(maxScoreAllowed);
            string where = filterByScore ? "AND h.ProbabilityScore < :maxScoreAllowed" : string.Empty;
            string sql = string.Format(@"
select m.Mass, h.ProbabilityScore from Hit h
inner join FragmentCoverage c on c.Id = h.FragmentCoverageId
inner join NeutralMass m on m.Id = c.MatchingPrecursorId
inner join Target t on t.Id = c.TargetId
inner join ProcessingRunDataFileMapping map on map.ProcessingRunId = t.ProcessingRunId
inner join DataFile f on f.Id = map.DataFileId
inner join DataFileToProjectLevel l on l.DataFileId = f.Id
where l.ProjectLevelId = :projectLevelId {0}
order by m.Mass", where);
            var query = this.StatelessSession.CreateSQLQuery(sql)
                .SetInt32("projectLevelId", projectLevelId);

            // The parameter is bound only when its condition was put into the SQL, because the
            // text holds :maxScoreAllowed only in that case.
            if (filterByScore)
            {
                query.SetDouble("maxScoreAllowed", maxScoreAllowed);
            }

            // With no AddScalar, the column names Mass and ProbabilityScore must match
            // MassScorePair properties for AliasToBean.
            var result = query
                .SetResultTransformer(Transformers.AliasToBean<MassScorePair>())
                .List<MassScorePair>();

            return result;
        }
        
        /// <summary>
        /// Lists every hit of one target, sorted by ascending probability score. Each row carries
        /// the ion total (N-terminal plus C-terminal), the proteoform's sequence, modification hash
        /// and terminal modifications, and the target's global q-value from aggregation level 0,
        /// defaulting to 1. Rows are read by position, so the SELECT order matters. Convert.ToInt32
        /// accepts whatever integer type the driver returns, while the double and string casts need
        /// exactly those column types.
        /// </summary>
        public TargetHitsSummary GetTargetSearchSummaries(int targetId)
        {
            var query = this.StatelessSession.CreateSQLQuery(@"
select h.Id as HitId, 
	   f.MatchingPrecursorId, 
	   (f.NTerminalIons + f.CTerminalIons) as TotalIons, 
	   h.MassDifferenceDaltons, 
	   h.ProbabilityScore,
	   p.Id as ProteoformId,
	   p.Sequence,
	   p.ModificationHash,
	   p.NTerminalModificationId,
	   p.CTerminalModificationId,
       ifnull(r.GlobalQvalue,1) as GlobalQValue,
       h.ExpectedValueScore,
       f.Id,
       h.CScore
from Hit h
inner join FragmentCoverage f on f.Id = h.FragmentCoverageId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
left outer join QualitativeResult r on r.ExternalId = f.TargetId AND r.AggregationLevel = 0
where f.TargetId = :targetId
order by h.ProbabilityScore")
                .SetInt32("targetId", targetId);

            var summary = new TargetHitsSummary(targetId);
            foreach (object[] item in query.List())
            {
                int hitId = Convert.ToInt32(item[0]);
                int? matchingPrecursorId = item[1].GetSafeNullable<int>();
                int totalIons = Convert.ToInt32(item[2]);
                double massDiff = (double)item[3];
                double probabilityScore = (double)item[4];
                int proteoformId = Convert.ToInt32(item[5]);
                string sequence = (string)item[6];
                string hashCode = (string)item[7];
                int? nterm = item[8].GetSafeNullable<int>();
                int? cterm = item[9].GetSafeNullable<int>();
                double globalQValue = item[10].GetSafe(0.0);
                double expectedValue = item[11].GetSafe(0.0);
                int fragmentCoverageId = Convert.ToInt32(item[12]);
                double cScore = item[13].GetSafe(0.0);

                var hit = new SearchHitSummary
                {
                    HitId = hitId,
                    FragmentCoverageId = fragmentCoverageId,
                    MatchingPrecursorId = matchingPrecursorId,
                    TotalIons = totalIons,
                    MassDifferenceDaltons = massDiff,
                    ProbabilityScore = probabilityScore,
                    ExpectedValueScore = expectedValue,
                    ProteoformId = proteoformId,
                    Sequence = sequence,
                    HashCode = hashCode,
                    NTerminalModificationId = nterm,
                    CTerminalModificationId = cterm,
                    GlobalQValue = globalQValue,
                    CScore = cScore
                };

                summary.Hits.Add(hit);
            }

            return summary;
        }

        /// <summary>
        /// Reads the same columns as GetTargetSearchSummaries for a single hit id. HitId is taken
        /// from the argument rather than from the row.
        /// </summary>
        public SearchHitSummary GetSearchHitSummary(int hitId)
        {
            var item = this.StatelessSession.CreateSQLQuery(@"
select h.Id as HitId, 
	   f.MatchingPrecursorId, 
	   (f.NTerminalIons + f.CTerminalIons) as TotalIons, 
	   h.MassDifferenceDaltons, 
	   h.ProbabilityScore,
	   p.Id as ProteoformId,
	   p.Sequence,
	   p.ModificationHash,
	   p.NTerminalModificationId,
	   p.CTerminalModificationId,
       ifnull(r.GlobalQvalue,1) as GlobalQValue,
       h.ExpectedValueScore,
       f.Id as FragmentCoverageId,
       h.CScore
from Hit h
inner join FragmentCoverage f on f.Id = h.FragmentCoverageId
inner join ChemicalProteoform p on p.Id = h.ChemicalProteoformId
left outer join QualitativeResult r on r.ExternalId = f.TargetId AND r.AggregationLevel = 0
where h.Id = :hitId
order by h.ProbabilityScore")
                .SetInt32("hitId", hitId)
                .UniqueResult() as object[];

            // Positions follow the SELECT order; nullable ids go through GetSafeNullable, so a
            // missing precursor or terminal modification stays null.
            int? matchingPrecursorId = item[1].GetSafeNullable<int>();
            int totalIons = Convert.ToInt32(item[2]);
            double massDiff = (double)item[3];
            double pScore = (double)item[4];
            int proteoformId = Convert.ToInt32(item[5]);
            string sequence = (string)item[6];
            string hashCode = (string)item[7];
            int? nterm = item[8].GetSafeNullable<int>();
            int? cterm = item[9].GetSafeNullable<int>();

            double globalQValue = item[10].GetSafe(0.0);
            double expectedValue = item[11].GetSafe(0.0);
            int fragmentCoverageId = item[12].GetSafe(0);
            double cScore = item[13].GetSafe(0.0);

            var hit = new SearchHitSummary
            {
                HitId = hitId,
                FragmentCoverageId = fragmentCoverageId,
                MatchingPrecursorId = matchingPrecursorId,
                TotalIons = totalIons,
                MassDifferenceDaltons = massDiff,
                ProbabilityScore = pScore,
                ExpectedValueScore = expectedValue,
                ProteoformId = proteoformId,
                Sequence = sequence,
                HashCode = hashCode,
                NTerminalModificationId = nterm,
                CTerminalModificationId = cterm,
                GlobalQValue = globalQValue,
                CScore = cScore
            };

            return hit;
        }


        /// <summary>
        /// Lists the protein entries reachable from a chemical proteoform through its biological
        /// proteoform pairs and their isoforms. An entry reached through two isoforms appears
        /// twice, because the query has no DISTINCT. Convert.ToInt32 turns a null taxon id into 0.
        /// </summary>
        public IEnumerable<ProteinEntry> GetEntriesForProteoform(int proteoformId)
        {
            var proteoformQuery = this.StatelessSession.CreateSQLQuery(@"
select e.Id, e.UniprotId, e.AccessionNumber, e.Description, e.TaxonId from Entry e
inner join Isoform i on i.EntryId = e.Id
inner join BiologicalProteoform pair on pair.IsoformId = i.Id
where pair.ChemicalProteoformId = :proteoformId")
                .SetInt32("proteoformId", proteoformId);

            var proteoforms = new List<ProteinEntry>();
            foreach (object[] item in proteoformQuery.List())
            {
                int id = Convert.ToInt32(item[0]);
                string uniprotId = (string)item[1];
                string accessionNumber = (string)item[2];
                string description = (string)item[3];
                int taxonId = Convert.ToInt32(item[4]);

                // The entry is built with an empty string as its second constructor argument; the
                // id and UniProt id are set afterwards.
                var isoform = new ProteinEntry(accessionNumber, "", description, taxonId) { Id = id };
                isoform.UniProtId = uniprotId;

                proteoforms.Add(isoform);
            }

            return proteoforms;
        }

        /// <summary>
        /// Sums the decoy hit count, score sum and log-score sum stored on the processing run to
        /// data file mappings of the listed files. Returns null for a null or empty list; null sums
        /// become zeros in CreateDecoyAggregates.
        /// </summary>
        public DecoyAggregates GetDecoyAggregates(ICollection<int> dataFileIds)
        {
            if (dataFileIds == null || dataFileIds.Count == 0)
            {
                return null;
            }
            object[] result = this.StatelessSession.CreateSQLQuery(@"
select sum(m.DecoyHitCount) as DecoyHitCount, sum(m.DecoySumScores) as DecoySumScores, sum(m.DecoySumLogScores) as DecoySumLogScores 
from ProcessingRunDataFileMapping m
where m.DataFileId IN (:dataFileIds);")
                .AddScalar("DecoyHitCount", NHibernateUtil.Int32)
                .AddScalar("DecoySumScores", NHibernateUtil.Double)
                .AddScalar("DecoySumLogScores", NHibernateUtil.Double)
                .SetParameterList("dataFileIds", dataFileIds)
                .UniqueResult() as object[];

            return this.CreateDecoyAggregates(result);
        }

        /// <summary>
        /// Rank counts join rows for those files whose probability score is strictly below the
        /// given score, and Total counts all of those join rows. Both count rows produced by the
        /// joins, so a hit whose target maps to several spectra or scan headers counts once per
        /// row. Example: score 0.05 with 3 rows below it out of 40 gives Rank 3 and Total 40. Null
        /// is returned for a null or empty list.
        /// </summary>
        public HitRank GetHitRank(ICollection<int> dataFileIds, double score)
        {
            if (dataFileIds == null || dataFileIds.Count == 0)
            {
                return null;
            }
            int rank = Convert.ToInt32(this.StatelessSession.CreateSQLQuery(@"
select count(*)
from Hit h 
inner join FragmentCoverage f on f.Id = h.FragmentCoverageId
inner join TargetObservedChargeStateMapping m on m.TargetId = f.TargetId
inner join Spectrum sp on sp.Id = m.SpectrumId
inner join ScanHeaderToSpectrum shs on shs.SpectrumId = sp.Id
inner join ScanHeader s on s.Id = shs.ScanHeaderId
where h.ProbabilityScore < :score AND s.DataFileId IN (:dataFileIds);")
                .SetParameterList("dataFileIds", dataFileIds)
                .SetDouble("score", score)
                .UniqueResult());

            int total = Convert.ToInt32(this.StatelessSession.CreateSQLQuery(@"
select count(*)
from Hit h 
inner join FragmentCoverage f on f.Id = h.FragmentCoverageId
inner join TargetObservedChargeStateMapping m on m.TargetId = f.TargetId
inner join Spectrum sp on sp.Id = m.SpectrumId
inner join ScanHeaderToSpectrum shs on shs.SpectrumId = sp.Id
inner join ScanHeader s on s.Id = shs.ScanHeaderId
where s.DataFileId IN (:dataFileIds);")
                .SetParameterList("dataFileIds", dataFileIds)
                .UniqueResult());

            return new HitRank { Rank = rank, Total = total };
        }

        /// <summary>
        /// An iterator, so the command is created and run only when enumeration starts, on the
        /// stateless session's connection. Each row comes back as an object array in column order.
        /// The reader and command are disposed when enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<IList<object>> RunRawSQL(string rawSqlQuery)
        {
            using (var cmd = this.StatelessSession.Connection.CreateCommand())
            {
                cmd.CommandText = rawSqlQuery;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        yield return row;
                    }
                }
            }
        }

        /// <summary>
        /// UniqueResult gives null for no rows and throws when the query returns more than one row.
        /// </summary>
        public object RunRawSQLSingleResult(string rawSqlQuery)
        {
            return this.StatelessSession.CreateSQLQuery(rawSqlQuery).UniqueResult();
        }
        #endregion

        /// <summary>
        /// For each neutral mass used as a matching precursor, returns its lowest probability
        /// score, sorted best first. The double cast needs the driver to return a double for min().
        /// </summary>
        public IEnumerable<BestHitResult> GetBestHits()
        {
            string query = @"
select n.Id, min(h.ProbabilityScore) as BestScore from FragmentCoverage f
inner join NeutralMass n on n.Id = f.MatchingPrecursorId
inner join Hit h on h.FragmentCoverageId = f.Id
group by n.Id
order by min(h.ProbabilityScore);";
            ISQLQuery sqlQuery = this.StatelessSession.CreateSQLQuery(query);
            var list = new List<BestHitResult>();
            foreach (var row in sqlQuery.List<object[]>())
            {
                list.Add(new BestHitResult
                {
                    MatchingPrecursorId = Convert.ToInt32(row[0]),
                    BestScore = (double)row[1]
                });
            }

            return list;
        }

        /// <summary>
        /// Loads every quant hit with its neutral mass. Columns 0 to 6 fill the QuantHit and
        /// columns 7 to 11 fill the NeutralMass passed to its constructor, so changing the SELECT
        /// order breaks the mapping. Enum values are cast from their stored integers.
        /// </summary>
        public ICollection<QuantHit> GetQuantHits()
        {
            string cmd = string.Format(@"
select q.Id,
       q.HitType,
       q.FalseDiscoveryRate,
       q.NegativeLogFalseDiscoveryRate,
       q.Estimate,
       q.Lower,
       q.Upper,
       n.Id as NeutralMassId,
       n.Mass,
       n.Intensity,
       n.Score,
       n.MassType
from QuantHit q
inner join NeutralMass n on n.Id = q.NeutralMassId;");

            var sqlQuery = this.StatelessSession.CreateSQLQuery(cmd);

            List<QuantHit> list = new List<QuantHit>();

            foreach (var row in sqlQuery.List<object[]>())
            {
                var mass = new NeutralMass
                {
                    Id = row[7].GetSafe(0),
                    Mass = row[8].GetSafe(0.0),
                    Intensity = row[9].GetSafe(0.0),
                    Score = row[10].GetSafe(0.0),
                    MassType = (MassType)row[11].GetSafe(0)
                };


                QuantHit hit = new QuantHit(mass)
                {
                    Id = row[0].GetSafe(0),
                    HitType = (QuantHitType)row[1].GetSafe(0),
                    FalseDiscoveryRate = row[2].GetSafe(0.0),
                    NegativeLogFalseDiscoveryRate = row[3].GetSafe(0.0),
                    Estimate = row[4].GetSafe(0.0),
                    Lower = row[5].GetSafe(0.0),
                    Upper = row[6].GetSafe(0.0)
                };

                list.Add(hit);
            }

            return list;
        }

        #region Session control


        /// <summary>
        /// A new transaction is opened only when none is active, so later calls reuse an active
        /// one. It is opened on the stateless session, which all writes here use.
        /// </summary>
        public sealed override void CreateTransaction()
        {
            if (this._transaction == null || !this._transaction.IsActive)
            {
                // Read committed lets statements in this transaction see only data that other
                // transactions have already committed.
                this._transaction = this.StatelessSession.BeginTransaction(IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// A null file is ignored. Otherwise the deletes are followed by Commit, which needs an
        /// active transaction and throws InvalidOperationException without one.
        /// </summary>
        public void RemoveDataFile(DataFile dataFile)
        {
            if (dataFile != null)
            {
                this.RemoveDataFileById(dataFile.Id);
                this.Commit();
            }
        }

        /// <summary>
        /// Deletes children before the parent: category mappings by SQL on the table name, then
        /// scan headers and the file itself by HQL on the entity names. Nothing is committed here,
        /// and the file's results and targets are not touched.
        /// </summary>
        public void RemoveDataFileById(int dataFileId)
        {

            // delete mappings to projects
            this.StatelessSession.CreateSQLQuery(@"delete from ProjectCategoryValueToDataFile where DataFileId = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();

            // delete any scan headers
            this.StatelessSession.CreateQuery(@"delete ScanHeaderNh h where h.DataFile.Id = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();

            // delete the data file
            this.StatelessSession.CreateQuery(@"delete DataFileNh d where d.Id = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();
        }

        /// <summary>
        /// Removes the file's result indexes, its processing run mappings and the fragment
        /// coverages of targets linked to its spectra; targets, spectra and scan headers stay in
        /// place. Nothing is committed here.
        /// </summary>
        public void RemoveDataFileResults(int dataFileId)
        {
            this.RemoveDataFileResultsAux(dataFileId);
        }

        private void RemoveDataFileResultsAux(int dataFileId)
        {
            this.StatelessSession.CreateQuery(@"delete DataFileIsoformIndex i where i.DataFile.Id = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();
            this.StatelessSession.CreateQuery(@"delete DataFileProteinEntryIndex i where i.DataFile.Id = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();
            this.StatelessSession.CreateQuery(@"delete ProcessingRunDataFileMapping m where m.DataFile.Id = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();

            // Any exception from the subquery form of the delete triggers the joined DELETE form,
            // which picks the same coverages.
            try
            {
                this.StatelessSession.CreateSQLQuery(@"delete from FragmentCoverage WHERE TargetId IN ( select distinct m.TargetId from TargetObservedChargeStateMapping m inner join Spectrum s on s.Id = m.SpectrumId where s.DataFileId = :dataFileId )").SetInt32("dataFileId", dataFileId).ExecuteUpdate();
            }
            catch
            {
                ////since mysql is silly
                this.StatelessSession.CreateSQLQuery(@"delete FragmentCoverage from FragmentCoverage inner join TargetObservedChargeStateMapping m on m.TargetId = FragmentCoverage.TargetId inner join Spectrum s on s.Id = m.SpectrumId where s.DataFileId = :dataFileId").SetInt32("dataFileId", dataFileId).ExecuteUpdate();
            }
        }

        public void RemoveDataFileTargets(int dataFileId)
        {
            this.RemoveDataFileTargetsAux(dataFileId);
        }

        /// <summary>
        /// Results are removed first so no coverage is left pointing at a deleted target. Both
        /// deletes find targets through TargetObservedChargeStateMapping, so those mapping rows
        /// must still exist when this runs.
        /// </summary>
        private void RemoveDataFileTargetsAux(int dataFileId)
        {
            this.RemoveDataFileResultsAux(dataFileId);

            this.StatelessSession.CreateSQLQuery(@"delete from Target WHERE Id IN ( select distinct m.TargetId from TargetObservedChargeStateMapping m inner join Spectrum s on s.Id = m.SpectrumId where s.DataFileId = :dataFileId )").SetInt32("dataFileId", dataFileId).ExecuteUpdate();
        }

        /// <summary>
        /// Each bulk insert uses a fresh BulkInsertOperation writing through the stateless session.
        /// The rows join whatever transaction is open and are not committed here.
        /// </summary>
        public void BulkInsertDataFile(DataFile dataFile)
        {
            var bulk = new BulkInsertOperation();
            bulk.BulkInsertDataFile(this.StatelessSession, dataFile);
        }

        /// <summary>
        /// The spectrum is written under the given processing run id.
        /// </summary>
        public void BulkInsertSpectrum(int processingRunId, Spectrum spectrum)
        {
            var operation = new BulkInsertOperation();
            operation.BulkInsertSpectrumAux(this.StatelessSession, processingRunId, spectrum);
        }

        /// <summary>
        /// The neutral mass is written under the given processing run id.
        /// </summary>
        public void BulkInsertNeutralMass(int processingRunId, NeutralMass neutralMass)
        {
            var operation = new BulkInsertOperation();
            operation.BulkInsertNeutralMassAux(this.StatelessSession, processingRunId, neutralMass);
        }

        /// <summary>
        /// Writes a single charge state observation; no processing run id is passed here.
        /// </summary>
        public void BulkInsertChargeStateObservation(ChargeStateObservation observation)
        {
            var operation = new BulkInsertOperation();
            operation.BulkInsertChargeStateObservationAux(this.StatelessSession, observation);
        }

        /// <summary>
        /// Writes one target under the given processing run id.
        /// </summary>
        public void BulkInsertTarget(int processingRunId, Target target)
        {
            var operation = new BulkInsertOperation();
            operation.BulkInsertTargetAux(this.StatelessSession, processingRunId, target);
        }

        /// <summary>
        /// Writes a batch of targets under one processing run id in a single call.
        /// </summary>
        public void BulkInsertTargets(int processingRunId, IEnumerable<Target> targets)
        {
            var operation = new BulkInsertOperation();
            operation.BulkInsertTargetsAux(this.StatelessSession, processingRunId, targets);
        }

        /// <summary>
        /// Only the processing run id is known here, so a ProcessingRun stub holding just that id
        /// is passed to the insert.
        /// </summary>
        public void BulkInsertAnalysis(int processingRunId, ICollection<FragmentCoverage> fragmentCoverages)
        {
            var operation = new BulkInsertOperation();
            ProcessingRun processingRun = new ProcessingRun { Id = processingRunId };
            operation.BulkInsertAnalysisAux(this.StatelessSession, processingRun, fragmentCoverages);
        }

        /// <summary>
        /// Writes the quant hits through the stateless session without committing.
        /// </summary>
        public void BulkInsertQuantHits(IEnumerable<QuantHit> quantHits)
        {
            var operation = new BulkInsertOperation();
            operation.BulkInsertQuantHits(this.StatelessSession, quantHits);
        }

        /// <summary>
        /// A null sequence does nothing; otherwise the results are written through the stateless
        /// session without committing.
        /// </summary>
        public void BulkInsertQualitativeResults(IEnumerable<QualitativeResult> results)
        {
            if (results == null)
            {
                return;
            }
            var operation = new BulkInsertOperation();
            operation.BulkInsertQualitativeResults(this.StatelessSession, results);
        }

        #endregion

        #region Categorization

        /// <summary>
        /// Projects the Level of each category-to-file mapping of the file, returning the category
        /// values assigned to it.
        /// </summary>
        public ICollection<ProjectCategoryValue> GetLevelsForDataFile(int dataFileId)
        {
            return this.Session.QueryOver<ProjectCategoryValueToDataFileNh>()
                .Where(x => x.DataFile.Id == dataFileId)
                .Select(x => x.Level)
                .List<ProjectCategoryValue>();
        }

        /// <summary>
        /// Loads, through the tracking session, every file mapping whose value belongs to the
        /// category, using a subquery of the category's distinct value ids. Each mapping is then
        /// deleted through the stateless session, one DELETE per mapping. Nothing is committed
        /// here.
        /// </summary>
        public void RemoveAllMappingsToFactor(ProjectCategory category)
        {
            var mappings = this.Session.QueryOver<ProjectCategoryValueToDataFileNh>()
                .WithSubquery
                .WhereProperty(x => x.Level.Id)
                .In(QueryOver.Of<ProjectCategoryValue>()
                        .Where(pt => pt.Category.Id == category.Id)
                        .Select(Projections.Distinct(Projections.Property<ProjectCategoryValue>(p => p.Id))))
                .List<ProjectCategoryValueToDataFileNh>();

            foreach (var mapping in mappings)
            {
                this.StatelessSession.Delete(mapping);
            }
        }

        /// <summary>
        /// Brings the file's category values in line with levelIds by comparing them to the current
        /// assignments. Example: current {1, 2} and requested {2, 3} keep 2, delete 1 and insert 3.
        /// A null levelIds means an empty request and removes every assignment. If the file is not
        /// found among the categorizations, every requested id is inserted.
        /// </summary>
        public void SetFactorAssignments(int dataFileId, IEnumerable<int> levelIds)
        {
            if (levelIds == null)
            {
                levelIds = new Collection<int>();
            }

            var toAdd = new List<int>(levelIds);
            var categorization = this.GetDataFileCategorization();
            // GetDataFileCategorization holds one summary per file, so the loop stops after
            // handling the matching file.
            foreach (var c in categorization)
            {
                if (c.DataFileId != dataFileId)
                {
                    continue;
                }

                // these are probably already mapped. Remove them from temp
                // other wise entries will be mapped twice
                foreach (var id in c.ProjectCategoryValueIds)
                {
                    if (levelIds.Contains(id))
                    {
                        toAdd.Remove(id);
                    }
                    else
                    {
                        // The mapping to delete is rebuilt from stub objects holding only the
                        // value id and the file id; the stateless Delete identifies the row from
                        // these.
                        var mapping = new ProjectCategoryValueToDataFileNh(
                            ProjectCategoryValue.CreateDummyProjectCategoryValue(id),
                            new DataFileNh
                            {
                                Id = dataFileId,
                            });

                        this.StatelessSession.Delete(mapping);
                    }
                }

                break;
            }

            // Whatever is left in toAdd was requested but not yet assigned, so each gets a new
            // mapping row.
            foreach (var levelId in toAdd)
            {
                var mapping = new ProjectCategoryValueToDataFileNh(
                    ProjectCategoryValue.CreateDummyProjectCategoryValue(levelId),
                    new DataFileNh
                    {
                        Id = dataFileId,
                    });

                this.StatelessSession.Insert(mapping);
            }
        }

        /// <summary>
        /// Returns one summary per data file with the ids of its category values. The left join
        /// gives files without values one row with a null value id, so they still appear with an
        /// empty list. Rows are grouped through the dictionary, so their order does not matter,
        /// though the order of the returned values is not defined.
        /// </summary>
        private IEnumerable<DataFileCategorizationSummary> GetDataFileCategorization()
        {
            string queryString = @"
select f.Id, f.Name, f.FilePath, c.ProjectCategoryValueId, f.Status, f.HasError, f.ErrorMessage
from DataFile f
left outer join ProjectCategoryValueToDataFile c on c.DataFileId = f.Id;";
            var query = this.StatelessSession.CreateSQLQuery(queryString);

            var list = new Dictionary<int, DataFileCategorizationSummary>();
            foreach (var row in query.List<object[]>())
            {
                var dataFileId = Convert.ToInt32(row[0]);
                var name = row[1] == null ? null : row[1].ToString();
                var filePath = row[2] == null ? null : row[2].ToString();

                // A null value id comes from the left join on a file without assignments and adds
                // nothing to the list.
                int? factorValueId = row[3] != null ? (int?)Convert.ToInt32(row[3]) : null;
                var status = (DataFileStatus)Convert.ToInt32(row[4]);
                var hasError = Convert.ToBoolean(row[5]);
                var errorMessage = Convert.ToString(row[6]);
                if (!list.ContainsKey(dataFileId))
                {
                    list.Add(dataFileId, new DataFileCategorizationSummary(dataFileId, name, filePath, status, hasError, errorMessage));
                }

                if (factorValueId.HasValue)
                {
                    list[dataFileId].ProjectCategoryValueIds.Add(factorValueId.Value);
                }                
            }

            return list.Values;
        }

        /// <summary>
        /// Updates only the category row; its values are not written.
        /// </summary>
        public void UpdateFactor(ProjectCategory category)
        {
            this.StatelessSession.Update(category);
        }

        /// <summary>
        /// An Id of 0 marks a new category: it and its values are inserted, and the id assigned by
        /// the insert is returned. An existing category is updated, its stored values (loaded with
        /// GetFactor) are deleted, and the current values are inserted again with Id reset to 0 so
        /// they become new rows. Example: stored {a, b} and current {b, c} delete a and b and
        /// insert b and c with new ids.
        /// </summary>
        public int SaveProjectCategory(ProjectCategory category)
        {
            if (category.Id == 0)
            {
                this.StatelessSession.Insert(category);
                foreach (var val in category.CategoryValues)
                {
                    this.StatelessSession.Insert(val);
                }
            }
            else
            {
                this.StatelessSession.Update(category);
                foreach (var val in this.GetFactor(category.Id).CategoryValues)
                {
                    this.StatelessSession.Delete(val);
                }

                foreach (var val in category.CategoryValues)
                {
                    val.Id = 0;
                    this.StatelessSession.Insert(val);
                }
            }

            return category.Id;
        }

        /// <summary>
        /// Values are deleted before the category so no value row is left pointing at a removed
        /// category.
        /// </summary>
        public void RemoveProjectCategory(ProjectCategory category)
        {
            foreach (var val in category.CategoryValues)
            {
                this.StatelessSession.Delete(val);
            }

            this.StatelessSession.Delete(category);
        }

        /// <summary>
        /// Returns all categories sorted by their Level property in ascending order.
        /// </summary>
        public ICollection<ProjectCategory> GetProjectCategories()
        {
            return this.GetEnumerable<ProjectCategory>(Order.Asc(@"Level"), null).ToList();
        }

        /// <summary>
        /// A stateless Get returns null when no category has this id.
        /// </summary>
        public ProjectCategory GetFactor(int projectCategoryId)
        {
            return this.StatelessSession.Get<ProjectCategory>(projectCategoryId);
        }

        #endregion

        /// <summary>
        /// Throws InvalidOperationException when the transaction is not active, for example after
        /// an earlier Commit. After committing, CreateTransaction must run again before the next
        /// write that is to be committed.
        /// </summary>
        public override void Commit()
        {
            if (!this._transaction.IsActive)
            {
                throw new InvalidOperationException("Oops! We don't have an active transaction");
            }

            this._transaction.Commit();
        }
    }
}
