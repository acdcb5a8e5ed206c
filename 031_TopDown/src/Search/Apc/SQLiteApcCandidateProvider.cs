/*
 * Supplies candidate proteoforms and protein entries from a read-only SQLite database with Entry,
 * Isoform and Proteoform tables. GetCandidates builds a WHERE clause from the precursor masses and
 * parameters, then chooses one of two paths. One path streams every matching row. The other orders
 * rows by mass and walks them against the sorted precursor masses. Each row is parsed from
 * ProForma into a CandidateProteoform that also serves as its own isoform and entry summary. Every
 * database call opens a ConnectionScope, which uses the injected connection if there is one, or
 * else opens and later disposes a per-call connection.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SQLite;
using TopDown.Biochemistry;
using TopDown.Dto;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.ProForma;
using TopDownProteomics.ProForma.Validation;

namespace TopDown.Search.Apc;

/// <summary>
/// SQLite database provider for candidate proteoforms for ApplicationPeakCalibrationSearcher 
/// </summary>
public class SQLiteApcCandidateProvider : SlidingCandidateProteoformProvider, IProteinEntryProvider, IDisposable
{
    /// <summary>
    /// Exactly one of these two is set by the chosen constructor. ConnectionScope checks the
    /// injected connection first, so the path is only used when no connection was given.
    /// </summary>
    private readonly SQLiteConnection _injectedConnection;
    private readonly string _databasePath;
    private readonly ICoreInformationProvider _infoProvider;
    private readonly Parameters _parameters;
    /// <summary>
    /// When this is non-null and precursor masses are given, GetFilterString throws, so candidate
    /// searches with targets cannot run.
    /// </summary>
    private readonly ICollection<ITargetedDualMass>? _fixedModifications;

    /// <summary>
    /// Row shape for DeferredQuery; sqlite-net maps result columns to these properties by name, so
    /// the aliases in the select query of GetCandidates must match these names.
    /// </summary>
    private class ProteoformRow
    {
        public ProteoformRow()
        {

        }

        public string Sequence { get; init; }
        public double MonoisotopicMass { get; set; }
        public double AverageMass { get; set; }
        public string EntryAccessionNumber { get; set; }
        public string EntryDescription { get; set; }
        public int TaxonId { get; set; }
        public string IsoformAccessionNumber { get; set; }
        public string IsoformDescription { get; set; }
        public string IsoformSequence { get; set; }
    }

    /// <summary>
    /// Implementation of <see cref="ICandidateProteoform"/>
    /// </summary>
    private class CandidateProteoform : ICandidateProteoform, IResultChemicalProteoform, IBiologicalProteoform, IProteinIsoformSummary, IProteinEntrySummary
    {
        /// <summary>
        /// One object plays every role a search result needs: the proteoform, its biological and
        /// chemical views, and its isoform and entry summaries. It does this by returning itself
        /// from BiologicalProteoform, Proteoform, Isoform, ChemicalProteoform and ProteinEntry.
        /// </summary>
        public CandidateProteoform(IResidue[] residues,
            string sequence,
            string fullSequence,
            IModificationIdentifier nTerminalModification,
            ICollection<IIndexedModificationIdentifier> modifications,
            double monoIsotopicMass,
            double averageMass,
            string entryAccession,
            string entryDescription,
            string isoformAccession,
            string isoformDescription,
            int taxonId,
            int startIndex)
        {
            StartIndex = startIndex;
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
            TaxonId = taxonId;
        }

        /// <summary>
        /// The parsed residue array is wrapped as Memory without copying; the residue objects come
        /// from the chemical proteoform's GetResidues.
        /// </summary>
        public Memory<IResidue> Residues { get; }
        public IDictionary<string, IUnitArea>? UnitAreasByFragmentationMethod { get; set; }
        public IBiologicalProteoform BiologicalProteoform => this;
        public string Sequence { get; }
        public IModificationIdentifier NTerminalModification { get; }
        /// <summary>
        /// No C-terminal modification is carried, because only the N-terminal modification and the
        /// indexed modifications are passed in from the parsed ProForma.
        /// </summary>
        IModificationIdentifier? IChemicalProteoform.CTerminalModification => null;
        public ICollection<IIndexedModificationIdentifier> Modifications { get; }
        public IResultChemicalProteoform Proteoform => this;
        public double MonoisotopicMass { get; }
        public double AverageMass { get; }

        public double GetMass(MassType massType)
        {
            return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
        }

        public IProteinIsoformSummary Isoform => this;
        public IChemicalProteoform ChemicalProteoform => this;
        public int StartIndex { get; }

        /// <summary>
        /// Inclusive end position inside the isoform sequence; for example, StartIndex 3 with
        /// Sequence "PEPT" gives 3 + 4 - 1 = 6, and a StartIndex of -1 (not located) yields -1.
        /// </summary>
        public int EndIndex
        {
            get { return StartIndex < 0 ? -1 : StartIndex + Sequence.Length - 1; }
        }

        string? IBiologicalProteoform.Description => null;
        public ICollection<IProteinFeature>? AppliedSequenceFeatures => null;
        public string IsoformAccession { get; }
        /// <summary>
        /// The explicit interface members separate the two accession and description pairs: the
        /// isoform summary reports the isoform values and the entry summary reports the entry
        /// values.
        /// </summary>
        string IProteinIsoformSummary.AccessionNumber => IsoformAccession;
        public IProteinEntrySummary ProteinEntry => this;
        public string IsoformDescription { get; }
        string? IProteinIsoformSummary.Description => IsoformDescription;
        private string FullSequence { get; }
        /// <summary>
        /// Through the isoform summary, Sequence is the whole isoform sequence, while the public
        /// Sequence is only the proteoform's own stretch of it.
        /// </summary>
        string IProteinIsoformSummary.Sequence => FullSequence;
        public string EntryAccession { get; }
        string IProteinEntrySummary.AccessionNumber => EntryAccession;
        public string EntryDescription { get; }
        string? IProteinEntrySummary.Description => EntryDescription;
        public int? TaxonId { get; }
    }

    /// <summary>
    /// Owns a connection only when it opened one itself; an injected connection is handed out but
    /// never disposed here, so its lifetime stays with whoever supplied it.
    /// </summary>
    private class ConnectionScope : IDisposable
    {
        private SQLiteConnection? _injectedConnection;
        private string _databasePath;
        private SQLiteConnection? _currentConnection;

        public ConnectionScope(SQLiteConnection? injectedConnection, string databasePath)
        {
            _injectedConnection = injectedConnection;
            _databasePath = databasePath;
        }

        /// <summary>
        /// Opens a new read-only connection on every call without an injected one; each caller in
        /// this class calls it once per scope, so the single field is enough to dispose what was
        /// opened.
        /// </summary>
        public SQLiteConnection GetConnection()
        {
            if (_injectedConnection != null)
            {
                return _injectedConnection;
            }

            _currentConnection =
                new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadOnly);

            return _currentConnection;
        }

        /// <summary>
        /// Closes only a connection this scope opened; with an injected connection the field stays
        /// null and nothing is disposed.
        /// </summary>
        public void Dispose()
        {
            _currentConnection?.Dispose();
        }
    }

    /// <summary>
    /// Parameters 
    /// </summary>
    public class Parameters : SlidingParameters
    {
        /// <summary>
        /// String keys into the inherited parameter store; GetFilterString and the entry methods
        /// read them with GetParameter.
        /// </summary>
        public const string UnmodifiedCandidatesOnlyKey = "only_basic";
        public const string IncludeCrossReferencesKey = "includeCrossReferences";
        public const string ProtienEntryAccessionFilterKey = "protien_entry_accession_filter";

        /// <summary>
        /// Whether or not isoforms with curated proteoforms should be filtered 
        /// </summary>
        public const string FilterIsoformsWithProteoforms = "filter_isoforms_with_proteoforms";

        /// <summary>
        /// Default constructor for the linear search parameters class
        /// </summary>
        /// <param name="precursorTolerance"></param>
        /// <param name="onlyConsiderSubsequences"></param>
        /// <param name="unmodifiedCandidatesOnly"></param>
        /// <param name="filterIsoformsWithProteoforms"></param>
        public Parameters(ITolerance precursorTolerance,
            bool onlyConsiderSubsequences = false,
            bool unmodifiedCandidatesOnly = false, bool filterIsoformsWithProteoforms = true)
            : base(precursorTolerance, onlyConsiderSubsequences)
        {
            // Only these two keys are set from the constructor; the cross-reference and
            // accession-filter keys get values from EnsureDefaultValues.
            SetParameter(UnmodifiedCandidatesOnlyKey, unmodifiedCandidatesOnly);
            SetParameter(FilterIsoformsWithProteoforms, filterIsoformsWithProteoforms);
        }

        /// <inheritdoc/>
        public override void EnsureDefaultValues()
        {
            // With overwriteValue false, only keys that are still missing are filled. An empty
            // accession filter means no IN clause is added, and curated-isoform filtering defaults
            // to on.
            base.EnsureDefaultValues();
            SetParameter(UnmodifiedCandidatesOnlyKey, false, overwriteValue: false);
            SetParameter(IncludeCrossReferencesKey, false, overwriteValue: false);
            SetParameter(ProtienEntryAccessionFilterKey, string.Empty, overwriteValue: false);
            SetParameter(FilterIsoformsWithProteoforms, true, overwriteValue: false);
        }
    }

    /// <summary>
    /// Create a proteoform provider backed by a SQLite database.
    /// </summary>
    /// <param name="databasePath"></param>
    /// <param name="infoProvider"></param>
    /// <param name="parameters"></param>
    /// <param name="fixedModifications"></param>
    public SQLiteApcCandidateProvider(string databasePath, ICoreInformationProvider infoProvider,
        Parameters parameters, ICollection<ITargetedDualMass>? fixedModifications = null) : base(parameters)
    {
        // Path mode: every query opens its own read-only connection through ConnectionScope and
        // closes it afterward.
        _parameters = parameters;
        _infoProvider = infoProvider;
        _databasePath = databasePath;
        _fixedModifications = fixedModifications;
    }

    /// <summary>
    /// Create a proteoform provider using an existing SQLite connection.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="infoProvider"></param>
    /// <param name="parameters"></param>
    /// <param name="fixedModifications"></param>
    public SQLiteApcCandidateProvider(SQLiteConnection connection, ICoreInformationProvider infoProvider, Parameters parameters,
        ICollection<ITargetedDualMass>? fixedModifications = null) : base(parameters)
    {
        // Connection mode: every query reuses this connection, and this class never disposes it.
        _parameters = parameters;
        _infoProvider = infoProvider;
        _injectedConnection = connection;
        _fixedModifications = fixedModifications;
    }

    /// <inheritdoc></inheritdoc>
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Public API")]
    public event EventHandler<InvalidProteinEntryArgs>? InvalidEntry;

    /// <inheritdoc />
    public IProteinEntry GetProteinEntry(string accessionNumber)
    {
        // Looks up a single entry by accession and fills it in; unlike GetProteinEntries, it keeps
        // isoforms with curated proteoforms and does not rebuild custom-modification features.
        using var scope = GetConnectionScope();

        var conn = scope.GetConnection();
        var entry = conn.Table<ProteinEntryCandidateDto>()
            .FirstOrDefault(x => x.AccessionNumber == accessionNumber);

        if (entry != null)
        {
            return PopulateProteinEntry(conn, entry);
        }

        // The event is raised with null arguments before throwing, so subscribers learn of the
        // miss even if the caller catches the exception.
        InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(null));

        throw new TopDownException("Could not find protein entry with accession " + accessionNumber + ".");
    }

    /// <summary>
    /// Loads child rows with one query per table, plus a feature query per isoform, and sets
    /// back-references from each child to its parent before returning the same DTO.
    /// </summary>
    private IProteinEntry PopulateProteinEntry(SQLiteConnection conn, ProteinEntryCandidateDto entry)
    {
        // Cross-references are loaded only when the parameter is on; otherwise
        // entry.CrossReferences keeps whatever the DTO held.
        if (_parameters.GetParameter<bool>(Parameters.IncludeCrossReferencesKey))
        {
            entry.CrossReferences = new List<IProteinDatabaseCrossReference>();

            foreach (var xref in conn.Table<ProteinDatabaseCrossReferenceDto>()
                         .Where(x => x.EntryId == entry.Id))
            {
                entry.CrossReferences.Add(xref);
                xref.ProteinEntry = entry;
            }
        }

        entry.Isoforms = new List<IProteinIsoform>();
        foreach (var isoform in conn.Table<ProteinIsoformCandidateDto>()
                     .Where(x => x.EntryId == entry.Id))
        {
            entry.Isoforms.Add(isoform);
            isoform.ProteinEntry = entry;

            // The features are taken from the table as stored, with no rebuilding of
            // custom-modification kinds.
            isoform.Features = [.. conn.Table<ProteinIsoformFeatureDto>()
                    .Where(x => x.IsoformId == isoform.Id)];
        }

        return entry;
    }

    /// <inheritdoc />
    public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = new CancellationToken(),
        IProgress<double>? progress = null)
    {
        // The total is read through its own scope before the main scope opens, and it feeds the
        // progress reporting for this enumeration.
        int resultCount = GetEntryCount();

        bool includeXrefs = _parameters.GetParameter<bool>(Parameters.IncludeCrossReferencesKey);

        // jump through some hoops to avoid hitting an index on every record

        bool filterIsoformsWithProteoforms =
            _parameters.GetParameter<bool>(Parameters.FilterIsoformsWithProteoforms);

        using var scope = GetConnectionScope();

        var connection = scope.GetConnection();

        // Isoforms, features and optional cross-references are grouped in memory by parent id, so
        // the streaming loop below does dictionary lookups instead of a query per entry.
        var isoformInfo = connection
            .Table<ProteinIsoformCandidateDto>()
            .GroupBy(x => x.EntryId)
            .ToDictionary(x => x.Key, x => x.ToList());

        var features = connection
            .Table<ProteinIsoformFeatureDto>()
            .Deferred()
            .GroupBy(x => x.IsoformId)
            .ToDictionary(x => x.Key, x => x.ToList<IProteinFeature>());

        Dictionary<int, List<ProteinDatabaseCrossReferenceDto>>? xrefs = null;

        if (includeXrefs)
        {
            xrefs = connection
                .Table<ProteinDatabaseCrossReferenceDto>()
                .Deferred()
                .GroupBy(x => x.EntryId)
                .ToDictionary(x => x.Key, x => x.ToList());
        }

        int index = 0;

        // This is an iterator, so the connection scope stays open until the caller finishes or
        // disposes the enumeration.
        foreach (var entry in connection.Table<ProteinEntryCandidateDto>().Deferred())
        {
            if (entry != null)
            {
                // add cross-references

                if (xrefs is not null && xrefs.ContainsKey(entry.Id))
                {
                    var xRefData = xrefs[entry.Id];

                    entry.CrossReferences = new List<IProteinDatabaseCrossReference>();

                    for (int i = 0; i < xRefData.Count; i++)
                    {
                        var xref = xRefData[i];
                        entry.CrossReferences.Add(xref);
                        xref.ProteinEntry = entry;
                    }
                }

                // Isoforms are looked up by entry id from the preloaded groups, and each entry
                // here is expected to have at least one isoform row.
                var isoforms = isoformInfo[entry.Id];

                entry.Isoforms = new List<IProteinIsoform>();

                // Need index access because some isoforms may get omitted

                for (int i = 0; i < isoforms.Count; i++)
                {
                    var isoform = isoforms[i];

                    // When filtering is on, isoforms flagged with curated proteoforms are dropped;
                    // any dropped isoform also gets no back-reference or features set.
                    if (!filterIsoformsWithProteoforms || !isoform.HasCuratedProteoforms)
                    {
                        entry.Isoforms.Add(isoform);
                        isoform.ProteinEntry = entry;
                        if (features.ContainsKey(isoform.Id))
                        {
                            var isoFeatures = new List<IProteinFeature>();
                            foreach (var feature in features[isoform.Id])
                            {
                                // Custom-modification features stored in the table are rebuilt
                                // through the ProteinFeature factories. The chemical-formula kind
                                // also needs the info provider.
                                if (feature.Type == ProteinFeatureType.ModifiedResidueCustomFormula)
                                {
                                    isoFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(
                                        feature.StartIndex,
                                        feature.EndIndex,
                                        feature.ReplacementSequence,
                                        _infoProvider,
                                        isAlwaysPresent: feature.IsAlwaysPresent,
                                        name: feature.Description));
                                }
                                else if (feature.Type == ProteinFeatureType.ModifiedResidueCustomMass)
                                {
                                    isoFeatures.Add(ProteinFeature.CreateCustomModificationMass(
                                        feature.StartIndex, feature.EndIndex, feature.ReplacementSequence,
                                        isAlwaysPresent: feature.IsAlwaysPresent,
                                        name: feature.Description));
                                }
                                else
                                {
                                    isoFeatures.Add(feature);
                                }
                            }

                            isoform.Features = isoFeatures;
                        }
                    }
                }


                // An entry whose isoforms were all filtered out is not yielded, but it still
                // counts toward progress below.
                if (entry.Isoforms.Count > 0)
                {
                    yield return entry;
                }
            }
            else
            {
                // A null row raises InvalidEntry, and continue skips the progress increment, so
                // the reported fraction only covers non-null rows.
                InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(null));
                continue;
            }

            // The index is passed by ref and advanced for each processed entry, measured against
            // the count taken at the start.
            Tools.Utility.IncrementAndReportProgress(progress, resultCount, ref index);
        }
    }

    /// <inheritdoc />
    public int GetEntryCount(CancellationToken token = default)
    {
        // Counts every Entry row, with no isoform filtering, so the count can exceed the number of
        // entries GetProteinEntries yields.
        using var scope = GetConnectionScope();

        var conn = scope.GetConnection();

        return conn.Table<ProteinEntryCandidateDto>().Count();
    }

    /// <inheritdoc />
    public override IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget>? targets,
        IMessenger? messenger = null,
        CancellationToken cancellationToken = new CancellationToken(),
        IProgress<double>? progress = null)
    {
        // The total search space reported is the unfiltered Proteoform row count, and it is sent
        // only when someone listens for that message.
        if (messenger?.HasRecipientsForMessage<TotalSearchSpaceIncreasedMessage>() ?? false)
        {
            messenger.Send(new TotalSearchSpaceIncreasedMessage(GetNumProteoformsInDatabase()));
        }

        // Monoisotopic is used when there are no targets; then masses stays null, no mass filter
        // is built, and every row passing the other conditions is returned.
        MassType precursorMassType = MassType.Monoisotopic;

        IEnumerable<IInferredNeutralMass>? masses = null;

        if (targets != null)
        {
            // The mass type of the first precursor of the first target sets the type for the whole
            // search, and the check below rejects any mix of types.
            precursorMassType = targets.First().Precursors.First().MassType;

            if (targets.SelectMany(t => t.Precursors).Any(p => p.MassType != precursorMassType))
            {
                throw new ArgumentException("Precursors do not all have the same mass type.", nameof(targets));
            }

            masses = targets.SelectMany(x => x.Precursors);
        }

        // get candidate proteoforms in precursor mass range

        string filterString = GetFilterString(masses, precursorMassType, out bool usedMergedRanges);

        int resultCount = 0;

        int progressIncrement = 1;

        if (progress != null)
        {
            // Counting runs a second query with the same filter, so it is done only when progress
            // is requested.
            resultCount = GetNumProteoformsFromQuery(filterString);
            // Reports about every hundredth of the rows; for example, 2500 rows give an increment
            // of 2500 / 100 + 1 = 26, and 50 rows give 1, which reports on every row.
            progressIncrement = (resultCount / 100) + 1;
        }

        // The column aliases must match ProteoformRow property names. A null filterString
        // concatenates as an empty string, which leaves the query without a WHERE clause.
        string tqlQuery = @"
select e.AccessionNumber as EntryAccessionNumber, 
       e.Description as EntryDescription, 
       e.TaxonId, 
       i.AccessionNumber as IsoformAccessionNumber, 
       i.Description as IsoformDescription, 
       i.Sequence as IsoformSequence,
       p.Sequence, 
       p.MonoisotopicMass,
       p.AverageMass
from Proteoform AS p
inner join Isoform i on i.Id = p.IsoformId
inner join Entry e on e.Id = i.EntryId
" + filterString;

        bool subSequenceSearch = _parameters.OnlyConsiderSubsequences;

        IEnumerable<ICandidateProteoform> candidates;

        // The ordered walk is used only when precursors exist, the search is not by subsequence,
        // and the mass filter was not built from the individual merged windows. In that case the
        // filter is the single span over all windows, or none at all, and it may return rows
        // between windows that the walk must reject.
        if (usedMergedRanges || subSequenceSearch || masses == null)
        {
            candidates = GetFormsInternal(tqlQuery, progress, resultCount, progressIncrement);
        }
        else
        {
            // sort by the mass column matching the precursor mass type
            
            tqlQuery += precursorMassType == MassType.Monoisotopic ? " order by p.MonoisotopicMass" : " order by p.AverageMass";
            // The walk needs both sides ascending: the SQL rows by the mass column and these
            // precursor masses.
            var orderedMasses = masses.Select(x => x.Mass).OrderBy(x => x).ToArray();
            
            candidates = GetFormsInternalWithFiltering(tqlQuery, orderedMasses, precursorMassType, progress, resultCount, progressIncrement);
        }

        foreach (var candidate in candidates)
        {
            // Cancellation is checked per yielded candidate; breaking disposes the inner
            // enumerator and so closes its connection scope.
            if (cancellationToken.IsCancellationRequested) { break; }

            // In subsequence mode, each database proteoform is expanded through the base
            // provider's overload against the targets, and can produce zero or more candidates.
            if (subSequenceSearch)
            {
                foreach (var cf in GetCandidates(candidate, targets, _infoProvider))
                {
                    yield return cf;
                }
            }
            else
            {
                yield return candidate;
            }
        }
    }

    /// <summary>
    /// Get the number of proteoforms in the current database
    /// </summary>
    /// <returns></returns>
    public int GetNumProteoformsInDatabase()
    {
        // Counts every proteoform row with no filters applied.
        string tql = "SELECT COUNT(*) FROM Proteoform";

        using var scope = GetConnectionScope();
        var connection = scope.GetConnection();
        return connection.ExecuteScalar<int>(tql);
    }

    /// <summary>
    /// Builds the WHERE clause from up to three groups joined by AND: unmodified only, an
    /// entry-accession list, and an OR of mass windows. It returns null when no group applies, and
    /// reports through usedMergedRanges whether the mass windows were emitted one by one.
    /// </summary>
    private string? GetFilterString(
        IEnumerable<IInferredNeutralMass>? precursors,
        MassType precursorMassType,
        out bool usedMergedRanges)
    {
        List<string> conditions = new List<string>(3);
        usedMergedRanges = false;
        // Restricts rows to those with IsModified equal to zero.
        if (_parameters.GetParameter<bool>(Parameters.UnmodifiedCandidatesOnlyKey))
        {
            conditions.Add("p.IsModified = 0");
        }

        string? entryAccessionPhrase =
            _parameters.GetParameter(Parameters.ProtienEntryAccessionFilterKey)!;

        if (!string.IsNullOrEmpty(entryAccessionPhrase))
        {
            // The parameter value is spliced into the IN list as written, so it has to be
            // formatted as SQL list items.
            conditions.Add("e.AccessionNumber IN (" + entryAccessionPhrase + ")");
        }

        List<string> massConditions = new List<string>(3);

        if (precursors != null && precursors.Any())
        {
            string? terminalModificationPhrase = null;

            // Fixed modifications are rejected only when precursor masses are present; without
            // them this check is never reached.
            if (_fixedModifications != null)
            {
                throw new TopDownException("Can't handle fixed modifications using APC v2.");
            }

            // The mass column follows the precursor mass type, so the filter compares like with
            // like.
            string massColumn = precursorMassType == MassType.Monoisotopic
                ? "p.MonoisotopicMass"
                : "p.AverageMass";

            // filtering 

            if (!_parameters.OnlyConsiderSubsequences && _parameters.PrecursorTolerance != null)
            {
                // Each precursor becomes a window of its mass plus or minus the tolerance at that
                // mass. For example, mass 10000 with a tolerance of 0.1 gives the window 9999.9 to
                // 10000.1.
                List<Range> rawRanges = precursors.Select(p =>
                {
                    double mass = p.Mass;
                    double mrgn = _parameters.PrecursorTolerance.GetTolerance(mass);
                    return new Range(mass - mrgn, mass + mrgn);
                }).ToList();

                // The raw windows are reduced through Range.Merge, and the count after merging
                // decides which form of filter is used.
                ICollection<Range> ranges = Range.Merge(rawRanges).ToList();

                // Above 20 windows, a single span from the lowest minimum to the highest maximum
                // replaces them, and usedMergedRanges stays false. That sends GetCandidates to the
                // ordered walk, which drops rows that fall between the windows.
                if (ranges.Count > 20)
                {
                    // super slow if we have more than a few ranges for some reason

                    ranges = new[] { new Range(rawRanges.Min(x => x.Min), rawRanges.Max(x => x.Max)) };
                }
                else
                {
                    usedMergedRanges = true;
                }

                foreach (var range in ranges)
                {
                    // The invariant culture keeps a decimal point in the SQL whatever the thread
                    // culture. Placeholder {3} receives the terminal phrase, which is still null
                    // here and formats as empty. This gives conditions such as (p.MonoisotopicMass
                    // >= 9999.9 AND p.MonoisotopicMass <= 10000.1).
                    massConditions.Add(string.Format(CultureInfo.InvariantCulture,
                        "({0} >= {1}{3} AND {0} <= {2}{3})", massColumn, range.Min, range.Max, terminalModificationPhrase));
                }
            }

            if (massConditions.Count > 0)
            {
                // The windows are ORed inside parentheses, so they combine with the other
                // conditions by AND as one unit.
                conditions.Add("(" + string.Join(" OR ", massConditions) + ")");
            }
        }

        if (conditions.Count > 0)
        {
            return "WHERE " + string.Join(" AND ", conditions);
        }

        return null;
    }

    /// <summary>
    /// Uses the same joins and filter as the main query, so the progress fraction is measured
    /// against the rows that query returns.
    /// </summary>
    private int GetNumProteoformsFromQuery(string filterString)
    {
        string tql = "SELECT count(*) FROM Proteoform AS p inner join Isoform i on i.Id = p.IsoformId inner join Entry e on e.Id = i.EntryId " + filterString;

        using var scope = GetConnectionScope();
        var connection = scope.GetConnection();
        return connection.ExecuteScalar<int>(tql);
    }

    /// <summary>
    /// Streams rows ordered by mass and keeps only those within tolerance of some precursor.
    /// Because the precursor pointer only moves forward, the cost is one pass over rows plus
    /// precursors.
    /// </summary>
    private IEnumerable<ICandidateProteoform> GetFormsInternalWithFiltering(string query,
        double[] orderedMasses, MassType precursorMassType,
        IProgress<double>? progress, int resultCount, int progressIncrement)
    {
        using var scope = GetConnectionScope();
        var conn = scope.GetConnection();

        // The pointer starts at the smallest precursor and is never reset, which relies on the
        // ascending order of both rows and masses.
        int precursorIndex = 0;
        var tolerance = _parameters.PrecursorTolerance;

        int count = 0;

        foreach (var row in conn.DeferredQuery<ProteoformRow>(query))
        {
            // Precursor masses are sorted ascending and rows arrive ordered by the mass of the
            // precursors' mass type, so the precursor index only ever moves forward. A positive
            // compare means the row is above the current precursor's window, so the loop advances
            // to the next precursor; no earlier precursor can match any later row. Example:
            // precursors [1000, 2000], row 1500 with tolerance 10 moves the index to 2000, gets a
            // negative compare and is skipped.
            double rowMass = precursorMassType == MassType.Monoisotopic ? row.MonoisotopicMass : row.AverageMass;
            int compare = tolerance.IsWithinTolerance(rowMass, orderedMasses[precursorIndex]);

            // The loop stops at the last precursor, so rows above its window keep a positive
            // compare and are skipped.
            while (compare > 0 && precursorIndex < orderedMasses.Length - 1)
            {
                precursorIndex++;
                compare = tolerance.IsWithinTolerance(rowMass, orderedMasses[precursorIndex]);
            }

            // Only a zero compare, meaning the row lies within tolerance, produces a candidate;
            // rows that are too light for the current precursor are left out.
            if (compare == 0)
            {
                yield return GetCandidateProteoform(row);
            }

            // Here count covers every row read, not only the yielded ones, so the fraction follows
            // the scan position within the filtered query.
            if (progress != null && (count % progressIncrement) == 0)
            {
                progress?.Report((double)count / resultCount);
            }

            count++;
        }
    }

    /// <summary>
    /// Yields every row of the query unchanged, for cases where the SQL filter alone decides the
    /// matches.
    /// </summary>
    private IEnumerable<ICandidateProteoform> GetFormsInternal(string query,
        IProgress<double>? progress, int resultCount,
        int progressIncrement)
    {
        using var scope = GetConnectionScope();
        var conn = scope.GetConnection();

        int count = 0;
        foreach (var row in conn.DeferredQuery<ProteoformRow>(query))
        {
            yield return GetCandidateProteoform(row);
            if (progress != null && (count % progressIncrement) == 0)
            {
                progress?.Report((double)count / resultCount);
            }

            count++;
        }
    }

    /// <summary>
    /// Turns a database row into a candidate by parsing its ProForma sequence, resolving residues
    /// and modifications through the info provider, and copying the stored masses rather than
    /// recomputing them.
    /// </summary>
    private ICandidateProteoform GetCandidateProteoform(ProteoformRow row)
    {
        // A new parser is created for each row; parse or resolution errors propagate out of the
        // enumeration.
        var pf = new ProFormaParser().ParseString(row.Sequence);

        var chemProteoform = pf.GetChemicalProteoform(_infoProvider);

        var residues = chemProteoform.GetResidues(_infoProvider);

        var isoformAccession = row.IsoformAccessionNumber;
        var entryAccession = row.EntryAccessionNumber;
        var entryDescription = row.EntryDescription;
        var isoformDescription = row.IsoformDescription;

        string sequence = chemProteoform.Sequence;
        string fullSequence = row.IsoformSequence;
        // The start position is the first occurrence of the bare sequence inside the isoform
        // sequence. For example, "PEPT" in "MKPEPTIDE" gives 2, and a sequence that is not found
        // gives -1, which also makes EndIndex -1.
        int index = fullSequence.IndexOf(sequence);

        return new CandidateProteoform(residues,
            sequence,
            fullSequence, chemProteoform.NTerminalModification,
            chemProteoform.Modifications, row.MonoisotopicMass,
            row.AverageMass, entryAccession,
            entryDescription, isoformAccession, isoformDescription, row.TaxonId, index);
    }

    /// <summary>
    /// A fresh scope is made per call, so concurrent enumerations in path mode each get their own
    /// connection.
    /// </summary>
    private ConnectionScope GetConnectionScope()
    {
        return new ConnectionScope(_injectedConnection, _databasePath);
    }

    #region IDisposable

    private bool disposedValue;

    /// <summary>
    /// Only records that disposal happened; connections are released by each ConnectionScope, and
    /// an injected connection is left to its owner.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose( bool disposing )' method
        Dispose(disposing: true);
    }

    #endregion
}
