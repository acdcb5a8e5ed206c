/*
 * Reads proteoform candidates for a top-down search from a read-only SQLite database whose
 * protein_form rows join to gene and protein_sequence rows. GetFilterString turns the options and
 * the precursor masses into a WHERE clause. The public search methods append that clause to a
 * SELECT, stream the rows with deferred queries, and turn each row into a CandidateProteoform by
 * parsing its RESID-annotated sequence and its header-style description. GetCandidates yields
 * candidates alone, while GetCandidateTargetSearchContexts pairs each candidate with the context
 * of a matching precursor and a set of decoys. Each query opens its own connection, which stays
 * open until the caller finishes or abandons enumeration.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TopDown.Biochemistry;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Search.BrilaTra
{
    /// <summary>
    /// Candidate provider backed by a SQLite file. The database path, filter options and
    /// collaborators are fixed at construction, and every query opens a fresh read-only connection
    /// to that path.
    /// </summary>
    public class SQLiteBrilaTraCandidateProteoformProvider : SlidingCandidateProteoformProvider
    {
        /// <summary>
        /// Adds two boolean options to the sliding-search parameters, each stored by key in the
        /// base parameter store: restricting rows to basicSeq = 1, and moving certain N-terminal
        /// modifications into the NTerminalModification slot.
        /// </summary>
        public class Parameters : SlidingCandidateProteoformProvider.SlidingParameters
        {
            public const string OnlyBasicKey = "only_basic";
            public const string TranslateNTerminalModificationKey = "translate_n_term_modification";

            public Parameters(ITolerance precursorTolerance, bool onlyConsiderSubsequences = false, bool onlyBasic = false, bool translateNTerminalModifications = false) : base(precursorTolerance, onlyConsiderSubsequences)
            {
                OnlyBasic = onlyBasic;
                TranslateNTerminalModifications = translateNTerminalModifications;
            }

            public bool OnlyBasic
            {
                get { return GetParameter<bool>(OnlyBasicKey); }
                set { SetParameter(OnlyBasicKey, value, true); }
            }

            public bool TranslateNTerminalModifications
            {
                get { return GetParameter<bool>(TranslateNTerminalModificationKey); }
                set { SetParameter(TranslateNTerminalModificationKey, value, true); }
            }

            /// <summary>
            /// Applies the base defaults first, then sets both options of this class to false.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                base.EnsureDefaultValues();

                SetParameter(OnlyBasicKey, false, false);
                SetParameter(TranslateNTerminalModificationKey, false, false);
            }
        }

        /// <summary>
        /// OnlyBasic and TranslateNTerminalModifications are copied into fields here, so changing
        /// them on the Parameters object later has no effect. PrecursorTolerance and
        /// OnlyConsiderSubsequences are instead read from the held _parameters at each query.
        /// geneIds may be null or empty to search all genes, and fixedModifications may be null.
        /// </summary>
        public SQLiteBrilaTraCandidateProteoformProvider(string databaseFile, ICoreInformationProvider infoProvider, SQLiteBrilaTraCandidateProteoformProvider.Parameters parameters, ICollection<int> geneIds, ICollection<ITargetedDualMass> fixedModifications, IDecoyCandidateProteoformFactory decoyCandidateProteoformFactory) : base(parameters)
        {
            _databaseFile = databaseFile;
            _infoProvider = infoProvider;
            _onlyBasic = parameters.OnlyBasic;
            _translateNTerminalModification = parameters.TranslateNTerminalModifications;
            _geneIds = geneIds;
            _fixedModifications = fixedModifications;
            _decoyCandidateProteoformFactory = decoyCandidateProteoformFactory;
            _parameters = parameters;
        }

        /// <summary>
        /// Row shape filled by sqlite-net from the candidate SELECT; property names match its
        /// column names and aliases. description and proteinSequence come from the joined gene and
        /// protein_sequence tables.
        /// </summary>
        private class ProteoformRow
        {
            public System.String description { get; set; }
            public System.String seq { get; set; }
            public int id { get; set; }
            public int fid { get; set; }
            public System.Double monoMass { get; set; }
            public System.Double avMass { get; set; }
            public int numBases { get; set; }
            public String proteinSequence { get; set; }
        }

        /// <summary>
        /// One immutable object serves as the candidate, chemical and biological proteoform,
        /// isoform summary and entry summary: each navigation property returns this, and the
        /// explicit interface members choose which stored string is seen.
        /// IProteinIsoformSummary.Sequence is the full protein sequence, while Sequence is the
        /// parsed subsequence. The C-terminal modification, biological description, applied
        /// features and taxon are null, and the isoform Id is the gene id.
        /// </summary>
        private class CandidateProteoform : ICandidateProteoform, IResultChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
        {
            public CandidateProteoform(IResidue[] residues, string sequence, string fullSequence, IModificationIdentifier nTerminalModification, ICollection<IIndexedModificationIdentifier> modifications, double monoIsotopicMass, double averageMass, string entryAccession, string entryDescription, string isoformAccession, string isoformDescription, int geneId, int startIndex)
            {
                Residues = residues;

                Sequence = sequence;
                FullSequence = fullSequence;

                NTerminalModification = nTerminalModification;
                Modifications = modifications;
                MonoisotopicMass = monoIsotopicMass;
                AverageMass = averageMass;

                EntryAccession = entryAccession;
                EntryDescription = entryDescription;

                IsoformAccession = isoformAccession;
                IsoformDescription = isoformDescription;

                GeneId = geneId;
                StartIndex = startIndex;
            }

            public int GeneId { get; }

            public Memory<IResidue> Residues { get; }
            public IDictionary<string, IUnitArea> UnitAreasByFragmentationMethod { get; set; }

            public IBiologicalProteoform BiologicalProteoform
            {
                get { return this; }
            }

            public string Sequence { get; }
            public IModificationIdentifier NTerminalModification { get; }
            public IModificationIdentifier CTerminalModification
            {
                get { return null; }
            }
            public ICollection<IIndexedModificationIdentifier> Modifications { get; }
            public IResultChemicalProteoform Proteoform
            {
                get { return this; }
            }

            public double MonoisotopicMass { get; }

            public double AverageMass { get; }

            /// <summary>
            /// Any mass type other than Monoisotopic returns the average mass.
            /// </summary>
            public double GetMass(MassType massType)
            {
                if (massType == MassType.Monoisotopic)
                    return MonoisotopicMass;
                else
                    return AverageMass;
            }

            public IProteinIsoformSummary Isoform
            {
                get { return this; }
            }

            public IChemicalProteoform ChemicalProteoform
            {
                get { return this; }
            }

            public int StartIndex { get; }

            public int EndIndex
            {
                // EndIndex is the last index of the subsequence within the full sequence, or -1
                // when the subsequence was not found there (StartIndex -1).
                get { return StartIndex < 0 ? -1 : StartIndex + Sequence.Length - 1; }
            }

            string IBiologicalProteoform.Description
            {
                get { return null; }
            }

            public ICollection<IProteinFeature> AppliedSequenceFeatures
            {
                get { return null; }
            }

            public string IsoformAccession { get; }

            string IProteinIsoformSummary.AccessionNumber
            {
                get { return IsoformAccession; }
            }

            int IProteinIsoformSummary.Id
            {
                get { return GeneId; }
            }

            public IProteinEntrySummary ProteinEntry
            {
                get { return this; }
            }

            public string IsoformDescription { get; }

            string IProteinIsoformSummary.Description
            {
                get { return IsoformDescription; }
            }

            private string FullSequence { get; }

            string IProteinIsoformSummary.Sequence
            {
                get { return FullSequence; }
            }

            public string EntryAccession { get; }

            string IProteinEntrySummary.AccessionNumber
            {
                get { return EntryAccession; }
            }

            public string EntryDescription { get; }

            string IProteinEntrySummary.Description
            {
                get { return EntryDescription; }
            }

            public int? TaxonId
            {
                get { return null; }
            }
        }

        /// <summary>
        /// Returns one GeneSequenceInformation per gene row, mapped through the GeneId, Description
        /// and Sequence aliases and carrying the gene's full protein sequence. The whole result is
        /// read into a list before the connection closes.
        /// </summary>
        public ICollection<GeneSequenceInformation> GetGeneSequenceInformation()
        {
            string query = @"
select g.id as GeneId, g.Description, s.Sequence
from protein_sequence s
inner join gene g on g.ProteinSequenceid = s.id;";

            List<GeneSequenceInformation> result;
            using (SQLiteConnection conn = GetConnection())
            {
                result = conn.Query<GeneSequenceInformation>(query);
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// Being an iterator, nothing here runs until enumeration starts, including the
        /// search-space message and the mass-type check. With targets null, no mass filter is
        /// built, and every row passing the gene and basic filters is yielded. Otherwise targets
        /// must hold at least one target with at least one precursor, because First() throws on an
        /// empty sequence.
        /// </summary>
        public override IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets, IMessenger messenger = null, CancellationToken cancellationToken = default(CancellationToken), IProgress<double> progress = null)
        {
            // Reports the size of the whole protein_form table, not of the filtered query, and
            // only when something listens for the message.
            if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
            {
                messenger.Send(new TotalSearchSpaceIncreasedMessage(GetNumProteoformsInDatabase()));
            }

            #region Get Sorted Array Of Precursor Masses

            MassType precursorMassType = MassType.Monoisotopic;

            IEnumerable<IInferredNeutralMass> precursors = null;
            if (targets != null)
            {
                // The first precursor's mass type decides which mass column is filtered and
                // ordered on; mixed types are rejected just below.
                precursorMassType = targets.First().Precursors.First().MassType;
                if (targets.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
                {
                    throw new ArgumentException("Precursors do not all have the same mass type.", "targets");
                }

                // This stays a lazy selection over targets and is enumerated again by each later
                // use.
                precursors = targets.SelectMany(x => x.Precursors);
            }

            #endregion

            bool usedMergedPrecursorRanges;
            string filterString = GetFilterString(precursors, precursorMassType, out usedMergedPrecursorRanges);

            int resultCount = 0; // expensive to compute, only do if needed
            int progressIncrement = 1;
            // Counting is a separate query with the same filter, run only when progress is wanted.
            // The increment gives reports about every one percent: 2500 rows give 2500 / 100 + 1 =
            // 26, so every 26th row reports. Zero rows give an increment of 1.
            if (progress != null)
            {
                resultCount = GetNumProteoformsFromQuery(filterString);
                progressIncrement = (resultCount / 100) + 1;
            }

            // have to be very careful directly putting in parameters, make sure they are verified by this point.
            string query = String.Format(@"
SELECT PF.fid, PF.id, PF.seq, PF.monoMass, PF.avMass, PF.numBases, G.description, s.Sequence as proteinSequence
FROM protein_form AS PF
INNER JOIN gene AS G ON G.id = PF.id
INNER JOIN protein_sequence s on s.id = G.ProteinSequenceid
{0}", filterString);

            bool onlyConsiderSubsequences = _parameters.OnlyConsiderSubsequences;
            IEnumerable<ICandidateProteoform> candidateProteoforms = null;
            // The SQL filter alone is relied on when it already holds one clause per merged range,
            // when subsequences are searched (no mass filter is written then), or when there are
            // no precursors. Only when the windows were collapsed into a single span does each row
            // need the per-precursor check below.
            if (usedMergedPrecursorRanges || onlyConsiderSubsequences || precursors == null)
            {
                candidateProteoforms = GetFormsInternal(query, progress, resultCount, progressIncrement);
            }
            else
            {
                query += precursorMassType == MassType.Monoisotopic ? " order by PF.monoMass" : " order by PF.avMass";
                // null test we did at the top
                double[] orderedMasses = precursors.Select(x => x.Mass).OrderBy(x => x).ToArray();
                // The masses are sorted ascending to line up with the ORDER BY just appended on
                // the same mass column, which the ordered walk depends on.
                candidateProteoforms = GetFormsInternalWithFiltering(query, orderedMasses, precursorMassType, progress, resultCount, progressIncrement);
            }

            foreach (ICandidateProteoform candidateProteoform in candidateProteoforms)
            {
                // Cancellation is checked between candidates; stopping the iteration disposes the
                // inner enumerator and, with it, the connection.
                if (cancellationToken.IsCancellationRequested)
                {
                    yield break;
                }
                // Each database form is expanded through the base class into candidates for the
                // targets, so one row can yield none or many results.
                if (onlyConsiderSubsequences)
                {
                    foreach (ICandidateProteoform candidate in GetCandidates(candidateProteoform, targets, _infoProvider))
                    {
                        yield return candidate;
                    }
                }
                else
                {
                    yield return candidateProteoform;
                }
            }
        }

        /// <summary>
        /// Not an iterator itself, so the message, the mass-type check and the filter string run at
        /// call time, as does the count query when progress is given. The returned sequence opens
        /// its connection only when enumerated. contexts must be non-empty with precursors, since
        /// Min and First throw on empty sequences.
        /// </summary>
        public IEnumerable<ICandidateTargetSearchContext> GetCandidateTargetSearchContexts(IEnumerable<ITargetSearchContextNew> contexts, int numDecoys, IMessenger messenger = null, CancellationToken cancellationToken = default(CancellationToken), IProgress<double> progress = null)
        {
            if (messenger != null && messenger.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>())
            {
                messenger.Send(new TotalSearchSpaceIncreasedMessage(GetNumProteoformsInDatabase()));
            }

            #region Get Sorted Array Of Precursor Masses

            ITargetSearchContextNew[] array = null;
            // Reuses the caller's array when one is passed; any other sequence is copied.
            if (contexts is ITargetSearchContextNew[])
            {
                array = (ITargetSearchContextNew[])contexts;
            }
            else
            {
                array = contexts.ToArray();
            }
            var targets = contexts.Select(x => x.TargetMatchInfo).ToArray();

            var precursors = targets.SelectMany(t => t.Precursors);

            // The smallest precursor mass goes to the subsequence path, which skips rows whose
            // monoMass lies below it.
            double minimumProductMass = precursors.Min(x => x.Mass);

            MassType precursorMassType = targets.First().Precursors.First().MassType;
            if (targets.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
            {
                throw new ArgumentException("Precursors do not all have the same mass type.", "targets");
            }

            #endregion

            bool usedMergedPrecursorRanges;
            string filterString = GetFilterString(precursors, precursorMassType, out usedMergedPrecursorRanges);

            int resultCount = 0; // expensive to compute, only do if needed
            if (progress != null)
            {
                resultCount = GetNumProteoformsFromQuery(filterString);
            }

            // have to be very careful directly putting in parameters, make sure they are verified by this point.
            string query = @"
SELECT PF.fid, PF.id, PF.seq, PF.monoMass, PF.avMass, PF.numBases, G.description, s.Sequence as proteinSequence
FROM protein_form AS PF
INNER JOIN gene AS G ON G.id = PF.id
INNER JOIN protein_sequence s on s.id = G.ProteinSequenceid
" + filterString;

            // Subsequence search leaves the rows in database order and slides each row over the
            // precursors. Absolute-mass search orders rows by the mass column of the precursors'
            // type so they can be merged with the sorted precursors.
            if (_parameters.OnlyConsiderSubsequences)
            {
                return GetCandidatePairsBioMarker(query, array, numDecoys, _parameters.PrecursorTolerance, precursorMassType, resultCount, minimumProductMass, cancellationToken, progress);
            }
            else
            {
                query += precursorMassType == MassType.Monoisotopic ? " order by PF.monoMass" : " order by PF.avMass";
                return GetCandidatePairsAbsoluteMass(query, array, numDecoys, _parameters.PrecursorTolerance, resultCount, cancellationToken, progress);
            }
        }

        /// <summary>
        /// Every precursor of every context is indexed to its context, so two precursors that
        /// compare equal make Dictionary.Add throw an ArgumentException. The precursors are sorted
        /// ascending by mass so their order agrees with the rows' ORDER BY. Each pair from
        /// OrderedMatching yields a context holding the row's candidate, its decoys and the matched
        /// precursor's context.
        /// </summary>
        private IEnumerable<ICandidateTargetSearchContext> GetCandidatePairsAbsoluteMass(string query, ITargetSearchContextNew[] contextsArray, int numDecoys, ITolerance tolerance, int resultCount, CancellationToken cancellationToken = default(CancellationToken), IProgress<double> progress = null)
        {
            var precursorMap = new Dictionary<IInferredNeutralMass, ITargetSearchContextNew>();
            List<IInferredNeutralMass> precursors = new List<IInferredNeutralMass>();
            for (int i = 0; i < contextsArray.Length; i++)
            {
                var precursorsArray = contextsArray[i].TargetMatchInfo.Precursors;
                for (int j = 0; j < precursorsArray.Length; j++)
                {
                    precursorMap.Add(precursorsArray[j], contextsArray[i]);
                    precursors.Add(precursorsArray[j]);
                }
            }

            // An empty context set fails here with ArgumentOutOfRangeException, before any query
            // runs.
            MassType precursorMassType = precursors[0].MassType;
            if (precursors.Any(p => p.MassType != precursorMassType))
            {
                throw new ArgumentException("Precursors do not all have the same mass type.", "precursors");
            }

            precursors.Sort((a, b) => a.Mass.CompareTo(b.Mass));

            IInferredNeutralMass[] precursorsArray1 = precursors.ToArray();

            int progressIncrement = (resultCount / 100) + 1;
            int count = 0;

            using (SQLiteConnection conn = GetConnection())
            {
                IEnumerable<ProteoformRow> rows = conn.DeferredQuery<ProteoformRow>(query);

                ProteoformRow currentRow = null;
                ICandidateProteoform[] decoys = null;

                // The row mass column follows the precursor mass type, and so does the ordering.
                foreach (var matched in OrderedMatchingUtility.OrderedMatching(rows, precursorsArray1, tolerance, precursorMassType == MassType.Monoisotopic ? (row => row.monoMass) : (Func<ProteoformRow, double>)(row => row.avMass), precursor => precursor.Mass))
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }

                    // A fresh candidate object is built for every pair, even when the same row
                    // matches several precursors.
                    var proteoform = GetCandidateProteoform(matched.Theoretical);

                    // A new decoy set is made only when this pair's row object differs from the
                    // previous pair's, so consecutive pairs of one row share decoys. With
                    // numDecoys zero, decoys stays null and every context receives null.
                    if (numDecoys > 0 && currentRow != matched.Theoretical)
                    {
                        decoys = new ICandidateProteoform[numDecoys];
                        for (int i = 0; i < numDecoys; i++)
                        {
                            decoys[i] = _decoyCandidateProteoformFactory.GenerateDecoy(proteoform, _infoProvider);
                        }
                        currentRow = matched.Theoretical;
                    }

                    // Maps the matched precursor back to the search context it came from.
                    var precursor = precursorMap[matched.Observation];
                    yield return new CandidateTargetSearchContext(proteoform, decoys, precursor);

                    // Reports count / resultCount on every progressIncrement-th pair; with
                    // progress null, no report is made and resultCount stays zero.
                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress?.Report(((double)count / resultCount));
                    }
                    count++;
                }

                // Reached only when matching runs to the end; on an early break or disposal, the
                // using block still disposes the connection.
                conn.Close();
            }
        }

        /// <summary>
        /// The caller has already checked that all precursors share one mass type, and passes that
        /// type in. Rows arrive in database order. Each row that clears the minimum mass is turned
        /// into a candidate and handed, with all precursors, to a ProteoformSlider; each result
        /// becomes a search context.
        /// </summary>
        private IEnumerable<ICandidateTargetSearchContext> GetCandidatePairsBioMarker(string query, ITargetSearchContextNew[] contextsArray, int numDecoys, ITolerance tolerance, MassType precursorMassType, int resultCount, double minimumPrecursorMass, CancellationToken cancellationToken = default(CancellationToken), IProgress<double> progress = null)
        {
            #region Get Sorted Array Of Precursor Masses

            var precursorMap = new Dictionary<IInferredNeutralMass, ITargetSearchContextNew>();
            List<IInferredNeutralMass> precursors = new List<IInferredNeutralMass>();
            for (int i = 0; i < contextsArray.Length; i++)
            {
                var precursorsArray = contextsArray[i].TargetMatchInfo.Precursors;
                for (int j = 0; j < precursorsArray.Length; j++)
                {
                    // As in the absolute-mass path, a precursor that compares equal to one already
                    // added makes Add throw.
                    precursorMap.Add(precursorsArray[j], contextsArray[i]);
                    precursors.Add(precursorsArray[j]);
                }
            }

            IInferredNeutralMass[] precursorsArray1 = precursors.ToArray();

            #endregion

            int progressIncrement = (resultCount / 100) + 1;
            int count = 0;
            using (SQLiteConnection conn = GetConnection())
            {
                IEnumerable<ProteoformRow> rows = conn.DeferredQuery<ProteoformRow>(query);

                // One slider instance is reused across every row of the query.
                ProteoformSlider sliding = new ProteoformSlider();

                foreach (ProteoformRow row in rows)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        yield break;
                    }

                    // Rows whose monoMass is below the smallest precursor mass are skipped before
                    // any candidate is built, and they are not counted toward progress.
                    if (row.monoMass < minimumPrecursorMass)
                    {
                        continue;
                    }

                    var theoretical = GetCandidateProteoform(row);
                    foreach (var slided in sliding.Slide(theoretical, precursorsArray1, tolerance, precursorMassType, _infoProvider))
                    {
                        var precursor = precursorMap[slided.Observation];

                        // Here each slid candidate gets its own decoys, built from that candidate;
                        // numDecoys of zero gives an empty array rather than null.
                        ICandidateProteoform[] decoys = new ICandidateProteoform[numDecoys];
                        for (int i = 0; i < numDecoys; i++)
                        {
                            decoys[i] = _decoyCandidateProteoformFactory.GenerateDecoy(slided.Theoretical, _infoProvider);
                        }

                        yield return new CandidateTargetSearchContext(slided.Theoretical, decoys, precursor);
                    }

                    // Progress here counts the rows processed, not the contexts yielded.
                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress?.Report(((double)count / resultCount));
                    }
                    count++;
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Counts every row of protein_form, ignoring all filters; this is the total search-space
        /// size sent in the messages.
        /// </summary>
        public int GetNumProteoformsInDatabase()
        {
            string query = "SELECT COUNT(*) FROM protein_form";
            using (SQLiteConnection conn = GetConnection())
            {
                int result = conn.ExecuteScalar<int>(query);
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Applies the same WHERE clause as the candidate query but without its joins, so the
        /// filter may name only protein_form columns. With a null filter, the whole table is
        /// counted.
        /// </summary>
        private int GetNumProteoformsFromQuery(string filterString)
        {
            string query = "SELECT count(*) FROM protein_form AS PF " + filterString;

            using (SQLiteConnection conn = GetConnection())
            {
                int result = conn.ExecuteScalar<int>(query);
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// Every call opens a new read-only connection to the database file, and callers dispose it
        /// with using, so no connection is shared between queries.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(_databaseFile, SQLiteOpenFlags.ReadOnly, storeDateTimeAsTicks: true);
        }

        private readonly TopDown.ICoreInformationProvider _infoProvider;

        private string _databaseFile;
        private bool _onlyBasic;
        private bool _translateNTerminalModification;
        /// <summary>
        /// Gene ids written straight into an IN list; null or empty means no gene filter.
        /// </summary>
        private ICollection<int> _geneIds;
        /// <summary>
        /// Each entry lowers the mass bounds by its mass times the count held in the protein_form
        /// column named by its target symbol.
        /// </summary>
        private readonly ICollection<ITargetedDualMass> _fixedModifications;
        private readonly IDecoyCandidateProteoformFactory _decoyCandidateProteoformFactory;
        /// <summary>
        /// Held so that PrecursorTolerance and OnlyConsiderSubsequences are read at query time.
        /// </summary>
        private Parameters _parameters;
        #region Query Building Methods

        /// <summary>
        /// Builds the WHERE clause shared by the count and candidate queries by ANDing up to three
        /// filters: basicSeq = 1 when OnlyBasic is set, the gene id list, and an OR of mass
        /// windows. usedMergedRanges is true only when one window per merged range was written,
        /// which tells callers that the SQL already limits rows to the precursor windows. Returns
        /// null when no filter applies.
        /// </summary>
        private string GetFilterString(IEnumerable<IInferredNeutralMass> precursors, MassType precursorMassType, out bool usedMergedRanges)
        {
            List<string> filters = new List<string>(3);
            usedMergedRanges = false;

            if (_onlyBasic)
            {
                filters.Add("basicSeq = 1");
            }

            if (_geneIds != null && _geneIds.Count > 0)
            {
                filters.Add("PF.id IN (" + string.Join(",", _geneIds) + ")");
            }

            #region Where Mass is Between Precursor Range
            List<string> massFilters = new List<string>(3);
            if (precursors != null && precursors.Any())
            {
                #region fixed mod string
                string fixedModString = null;
                // For each fixed modification, " - (PF.<symbol> * <mass>)" is appended to both
                // bounds, so a stored mass without fixed modifications is compared against a
                // window shifted down by that row's fixed-modification mass. With one modification
                // of mass 57.02 on symbol C and a window of 10000 to 10004, a row holding 2 such
                // residues needs a monoMass between 9885.96 and 9889.96.
                if (_fixedModifications != null && _fixedModifications.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var mod in _fixedModifications)
                    {
                        // Invariant culture keeps the period as the decimal separator inside the
                        // SQL text.
                        sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, " - (PF.{0} * {1})", mod.Target.Symbol, mod.GetMass(precursorMassType)));
                    }
                    fixedModString = sb.ToString();
                }
                #endregion

                string massType = precursorMassType == MassType.Monoisotopic ? "monoMass" : "avMass";

                #region Search Mass Ranges
                // No mass filter is written when subsequences are searched or no tolerance is set;
                // rows are then limited only by the gene and basic filters.
                if (!_parameters.OnlyConsiderSubsequences && _parameters.PrecursorTolerance != null)
                {
                    // normal behavior
                    List<Range> ranges = new List<Range>(precursors.Select(p =>
                    {
                        // Each precursor gives a window of its mass plus and minus the tolerance
                        // at that mass; for example, mass 10002 with a tolerance of 2 gives 10000
                        // to 10004.
                        double mz = p.Mass;
                        double tolerance = _parameters.PrecursorTolerance.GetTolerance(mz);

                        return new Range(mz - tolerance, mz + tolerance);
                    }));

                    ICollection<Range> mergedRanges = Range.Merge(ranges).ToList();

                    // Above 20 windows, a single span from the lowest minimum to the highest
                    // maximum of the unmerged windows replaces them. usedMergedRanges then stays
                    // false, so the caller must check each row against the precursors itself.
                    if (mergedRanges.Count > 20)
                    {
                        // it would be silly to have too many filter checks in the query, but few enough to easily do linearly. many checks with few results is probably faster linearly
                        // merged ranges may be overkill but you might be able to remove some false positives by not having too many overly broad ranges
                        // therefore other mass related search result filters (e.g. in the "GetFormsInternalFiltering" function) should still be applied regardless

                        mergedRanges = new List<Range>();
                        mergedRanges.Add(new Range(ranges.Min(x => x.Min), ranges.Max(x => x.Max)));
                    }
                    else
                    {
                        usedMergedRanges = true;
                    }

                    foreach (Range range in mergedRanges)
                    {
                        // Each window becomes "(monoMass >= min AND monoMass <= max)", or the
                        // avMass equivalent, with the fixed-modification shift after each bound,
                        // written in invariant culture.
                        massFilters.Add(String.Format(System.Globalization.CultureInfo.InvariantCulture, "({0} >= {1}{3} AND {0} <= {2}{3})", massType, range.Min, range.Max, fixedModString));
                    }
                }
                #endregion

                if (massFilters.Count > 0)
                {
                    // The windows are ORed inside one parenthesised filter so that they combine
                    // correctly with the ANDed gene and basic filters.
                    filters.Add("(" + String.Join(" OR ", massFilters) + ")");
                }
            }
            #endregion

            if (filters.Count > 0)
                return "WHERE " + String.Join(" AND ", filters);
            else
                return null;
        }
        #endregion
        #region Create Candidate Proteoform Methods

        /// <summary>
        /// Walks the mass-ordered rows and the sorted masses together with one index, yielding only
        /// rows within tolerance of some precursor. Example with masses 1000 and 2000 and a
        /// tolerance of 1: a row at 999.5 matches 1000 and is yielded. A row at 1500 lies past
        /// 1000, so the index moves to 2000, where the row falls short and is skipped. A row at
        /// 2000.5 matches. A row at 2500 lies past the last mass and is skipped, since the index
        /// cannot advance further.
        /// </summary>
        private IEnumerable<ICandidateProteoform> GetFormsInternalWithFiltering(string query, double[] orderedMasses, MassType precursorMassType, IProgress<double> progress, int resultCount, int progressIncrement)
        {
            using (SQLiteConnection conn = GetConnection())
            {
                int precursorIndex = 0;

                ITolerance tolerance = _parameters.PrecursorTolerance;

                // do
                // check overlap
                // if yes, use form and move on
                // if no, move on
                // while no overlap, and rows exist

                int count = 0;

                foreach (ProteoformRow row in conn.DeferredQuery<ProteoformRow>(query))
                {
                    // This relies on two orderings: rows arrive ascending by the mass column of the
                    // precursors' mass type (the caller appends the matching "order by") and
                    // orderedMasses is ascending. A positive result moves to the next larger
                    // precursor, and because both sequences ascend, the index never moves back.
                    // orderedMasses must hold at least one value.
                    double rowMass = precursorMassType == MassType.Monoisotopic ? row.monoMass : row.avMass;
                    int matchResult = tolerance.IsWithinTolerance(rowMass, orderedMasses[precursorIndex]);

                    while (matchResult > 0 && precursorIndex < orderedMasses.Length - 1)
                    {
                        matchResult = tolerance.IsWithinTolerance(rowMass, orderedMasses[++precursorIndex]);
                    }


                    if (matchResult == 0)
                    {
                        yield return GetCandidateProteoform(row);
                    }

                    // Progress counts every row read, skipped ones included, which agrees with
                    // resultCount coming from the same filter.
                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress?.Report(((double)count / resultCount));
                    }
                    ++count;
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Yields one candidate per row in query order with no mass check; used when the SQL filter
        /// is precise enough or absent.
        /// </summary>
        private IEnumerable<ICandidateProteoform> GetFormsInternal(string query, IProgress<double> progress, int resultCount, int progressIncrement)
        {
            using (SQLiteConnection conn = GetConnection())
            {
                int count = 0;
                foreach (ProteoformRow row in conn.DeferredQuery<ProteoformRow>(query))
                {
                    yield return GetCandidateProteoform(row);

                    if (progress != null && count % progressIncrement == 0)
                    {
                        progress?.Report(((double)count / resultCount));
                    }
                    ++count;
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Passes zero for both masses so that the masses are recomputed from the parsed residues
        /// instead of being taken from the row's stored mass columns.
        /// </summary>
        private ICandidateProteoform GetCandidateProteoform(ProteoformRow row)
        {
            return GetCandidateProteoform(row.numBases, row.seq, row.proteinSequence, row.description, _infoProvider, 0, 0, _translateNTerminalModification, row.id);
        }

        /// <summary>
        /// Parses a RESID-annotated sequence: "(" id ")" names a RESID modification and "[" mass
        /// "]" a custom-mass modification, and either one applies to the next residue letter. For
        /// "A(12)C[16.0]K" the sequence is ACK, with RESID modification 12 at index 1 on C and the
        /// custom mass at index 2 on K. The arrays are sized by length, which must equal the number
        /// of residue letters.
        /// </summary>
        private static ICandidateProteoform GetCandidateProteoform(int length, string resid, string fullSequence, string description, TopDown.ICoreInformationProvider infoProvider, double monoIsotopicMass, double averageMass, bool translateNTerminalModification, int geneId)
        {
            // Throws before parsing when any of the three strings is null.
            if (resid == null || fullSequence == null || description == null)
                throw new TopDownException("Must have RESID string, full sequence, and description.");

            char[] sequence = new char[length];
            IResidue[] residues = new IResidue[length];
            IList<IIndexedModificationIdentifier> modifications = new List<IIndexedModificationIdentifier>();
            IModification nTerminalModification = null;

            int currentIndex = 0;
            IModification currentModification = null;
            for (int i = 0; i < resid.Length; i++)
            {
                // Reading up to the closing bracket runs past the end of the string and throws if
                // the bracket is never closed.
                if (resid[i] == '(')
                {
                    string currentModRESIDString = "";
                    i++;

                    while (resid[i] != ')')
                        currentModRESIDString += resid[i++];

                    // The text between the parentheses must parse as an integer RESID id.
                    currentModification = infoProvider.GetModification(new ModificationIdentifier("RESID", Convert.ToInt32(currentModRESIDString)));
                }
                else if (resid[i] == '[')
                {
                    string customMass = "";
                    i++;

                    while (resid[i] != ']')
                        customMass += resid[i++];

                    // Invariant culture makes the period the decimal separator whatever the
                    // machine's locale.
                    currentModification = new CustomMassModification(Convert.ToDouble(customMass, System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    IResidue currentResidue = infoProvider.GetResidue(resid[i]);
                    // A pending modification is consumed by the first residue after it and then
                    // cleared, so of two modifications in a row only the second is applied.
                    if (currentModification != null)
                    {
                        // Only a modification on the first residue can be translated. Ids 41
                        // through 56, 354 and 364 are replaced by PSI-MOD modification 1458, which
                        // becomes NTerminalModification and is not added to the indexed list;
                        // other ids stay indexed at position 0.
                        if (translateNTerminalModification && currentIndex == 0)
                        {
                            if ((currentModification.ModificationId >= 41 && currentModification.ModificationId <= 56)
                                || currentModification.ModificationId == 354 || currentModification.ModificationId == 364) //other N-term modifications that we now translate
                            {
                                currentModification = infoProvider.GetModification(new ModificationIdentifier("PSI-MOD", 1458));
                                nTerminalModification = currentModification;
                            }
                            else
                            {
                                modifications.Add(new IndexedModification(currentModification, currentIndex));
                            }
                        }
                        else
                        {
                            modifications.Add(new IndexedModification(currentModification, currentIndex));
                        }
                        // The residue is wrapped with the modification actually applied (the
                        // translated one when translation happened), so its mass includes that
                        // modification.
                        currentResidue = new ModifiedResidue(currentResidue, currentModification);
                        currentModification = null;
                    }

                    sequence[currentIndex] = resid[i];
                    residues[currentIndex] = currentResidue;
                    currentIndex++;
                }
            }

            #region accession
            // Expects a header such as ">name, ABC123-2; Isoform 2 in Example protein". Group 2
            // ("ABC123-2") is kept as the isoform accession and converted into an entry accession,
            // and group 3 is the summary. When the pattern does not match, both groups come back
            // empty.
            Match match = Regex.Match(description, ">(.*?),\\s*([\\w\\d\\-]+);\\s*(.*)");

            string entry = match.Groups[2].Value;
            string summary = match.Groups[3].Value;

            string entryAccession = ProteomicsUtility.GetUniProtEntryAccession(entry);

            string entryDescription = summary;
            string isoformSummary = null;
            // Text after the first " in " becomes the entry description and text before it the
            // isoform summary, so the example gives "Example protein" and "Isoform 2". Without "
            // in ", the whole summary is the entry description and the isoform description is
            // null.
            int indexIn = summary.IndexOf(" in ");
            if (indexIn >= 0)
            {
                entryDescription = summary.Substring(indexIn + 4);
                isoformSummary = summary.Substring(0, indexIn);
            }
            #endregion

            // Both masses zero means none was supplied, and both callers in this class pass zeros.
            // The mass is then water plus every residue's mass, modified residues included.
            if (monoIsotopicMass == 0 && averageMass == 0)
            {
                monoIsotopicMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
                averageMass = infoProvider.GetWaterMass(MassType.Average);;

                foreach (IResidue residue in residues)
                {
                    monoIsotopicMass += residue.GetMass(MassType.Monoisotopic);
                    averageMass += residue.GetMass(MassType.Average);
                }
            }

            string sequenceString = new String(sequence);
            // Finds the first occurrence of the parsed subsequence in the full protein sequence;
            // this position feeds StartIndex and EndIndex.
            int startIndex = fullSequence.IndexOf(sequenceString);

            return new CandidateProteoform(residues, sequenceString, fullSequence, nTerminalModification, modifications, monoIsotopicMass, averageMass, entryAccession, entryDescription, entry, isoformSummary, geneId, startIndex);
        }

        /// <summary>
        /// Builds a candidate outside any query: the length is the number of letters in resid, the
        /// gene id is fixed at 1, and the masses are computed from the residues.
        /// </summary>
        public static ICandidateProteoform CreateCandidateProteoform(string resid, string fullSequence, string description, ICoreInformationProvider infoProvider, bool translateNTerminalModification)
        {
            return GetCandidateProteoform(resid.Count(char.IsLetter), resid, fullSequence, description, infoProvider, 0, 0, translateNTerminalModification, 1);
        }
        #endregion
    }
}
