using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using ProSightPC.Shared;
using Thermo.Magellan.Proteomics.FastaFileHandling;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.Scoring.Lambda;
using TopDown.Tools;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using TopDown.IO;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Base of the search nodes: takes the spectra its parent sends, and when the parent is done
    /// identifies them (IdentifyPeptides) and hands the matches to its children.
    /// </summary>
    public abstract class SearchNodeBase : ProcessingNode<PeptideSpectrumMatchesCollection>, IResultsSink<MassSpectrumCollection>
    {
        [StringParameter(Category = "1. Input Data", DisplayName = "Database", Description = "The SQLite proteoform database to be searched.", ValueRequired = true, Position = 0)]
        public StringParameter SQliteDatabase;

        [BooleanParameter(Category = "1. Input Data", DisplayName = "Write PUF File", Description = "Writes the search results to a PUF file in the study folder.", DefaultValue = "true", Position = 20, IsAdvanced = true)]
        public BooleanParameter OutputPuf;

        [StringSelectionParameter(Category = "1. Input Data", DisplayName = "Fragmentation Method", Description = "Overrides the fragmentation method of the spectra.", SelectionValues = new[] { FragmentationMethodType.Auto, FragmentationMethodType.CID, FragmentationMethodType.ECD, FragmentationMethodType.ETD, FragmentationMethodType.HCD }, DefaultValue = FragmentationMethodType.Auto, Position = 21, IsAdvanced = true)]
        public SimpleSelectionParameter<string> FragmentationMethodEnumParameter2;

        [StringSelectionParameter(Category = "4. Multithreading Options", DisplayName = "Processing Thread Count", Description = "Number of threads to use for the search. High = n-1 total logical processors, Medium = n/2 total logical processors, Low 1 logical processor.", SelectionValues = new[] { "High", "Medium", "Low" }, ValueRequired = true, Sorted = false, IsMultiSelect = false, DefaultValue = "High", Position = 41, IsAdvanced = true)]
        public SimpleSelectionParameter<string> MultithreadingOptionsParameter;

        protected readonly CustomDataField m_customDataField = new CustomDataField("Delta M");
        protected readonly CustomDataField cScore_customDataField = new CustomDataField("C-Score");
        protected readonly CustomDataField corrected_da_customDataField = new CustomDataField("Corrected Delta Mass (Da)");
        protected readonly CustomDataField corrected_ppm_customDataField = new CustomDataField("Corrected Delta Mass (ppm)");

        /// <summary>The scores the node reports on its matches, by name.</summary>
        protected readonly IDictionary<string, ScoreDefinition> Scores = new Dictionary<string, ScoreDefinition>
        {
            { "ProbabilityScore", new ScoreDefinition(1, "ProbabilityScore") },
            { "EValue", new ScoreDefinition(2, "EValue") }
        };

        /// <summary>The information provider the search reads residues and modifications from.</summary>
        protected IProSightExtendedCoreInformationProvider _psInfoProvider;
        protected IExtendedInformationProvider _informationProvider;

        protected libPUF.FixedModificationList _fixedModificationList = new libPUF.FixedModificationList();
        protected Collection<IDualMass> _fixedModificationsCollection = new Collection<IDualMass>();

        /// <summary>The PUF search parameters of this run (set before the spectra are searched).</summary>
        protected libPUF.ISearchParameters _pufSearchParameters;

        private readonly List<MassSpectrum> _spectra = new List<MassSpectrum>();

        /// <summary>The intact mass type of the spectra being searched (set from the first spectrum).</summary>
        protected MassType PrecursorMassType { get; private set; }

        public void OnResultsSent(IProcessingNode sender, MassSpectrumCollection result)
        {
            lock (_spectra)
                _spectra.AddRange(result);
        }

        public override void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
        {
            var matches = IdentifyPeptides(_spectra, false);
            if (matches != null && matches.Count > 0)
                SendResults(matches);
            FireProcessingFinishedEvent(new ResultsArguments("http://thermo.magellan.com/owl/DataTypes/Psms"));
        }

        /// <summary>
        /// Profile precursor spectra give average intact masses, centroided ones monoisotopic (as the
        /// targets are made).
        /// </summary>
        protected void SetPrecursorMassType(MassSpectrum spectrum)
        {
            PrecursorMassType = spectrum.Precursor.PrecursorSpectrum.HasProfilePoints
                ? MassType.Average
                : MassType.Monoisotopic;
        }

        /// <summary>
        /// Refreshes the node's PUF search parameters before a search (from the node's current
        /// settings).
        /// </summary>
        protected void UpdateProcessingNodeParameters(Target target, IExtendedInformationProvider informationProvider)
        {
            _pufSearchParameters = CreatePufSearchParameters();
        }

        /// <summary>The core's current lambda scoring model over the information provider.</summary>
        protected LambdaModel GetLambdaModel(IExtendedInformationProvider informationProvider, SearchParameters searchParameters)
        {
            return (LambdaModel)LambdaModel.CreateFromCurrentVersion(informationProvider);
        }

        /// <summary>The modifications of a proteoform, each resolved through the provider, at its residue.</summary>
        protected IEnumerable<IIndexedModification> GetModificationIndexPairs(ICoreInformationProvider informationProvider, IChemicalProteoform proteoform)
        {
            if (proteoform.Modifications == null)
                return Enumerable.Empty<IIndexedModification>();

            return proteoform.Modifications
                .Select(m => (IIndexedModification)new IndexedModification(informationProvider.GetModification(m), m.Index))
                .ToList();
        }

        /// <summary>
        /// A match on a sequence from its start residue, with its modifications by residue and its
        /// missed cleavages and search engine rank.
        /// </summary>
        protected PeptideMatch CreatePeptideMatch(int startResidue, int missedCleavages, string sequence, IEnumerable<IIndexedModification> modifications, int searchEngineRank, ICoreInformationProvider informationProvider)
        {
            var match = new PeptideMatch
            {
                Sequence = sequence,
                StartResidue = startResidue,
                MissedCleavages = missedCleavages,
                SearchEngineRank = searchEngineRank
            };
            foreach (var modification in modifications)
                match.Modifications.Add(new KeyValuePair<int, string>(modification.Index, modification.Name));
            return match;
        }

        /// <summary>
        /// One peptide hit per candidate of each coverage of the pair: a match on the candidate's
        /// sequence with its probability score and e-value, assigned to the candidate's protein.
        /// </summary>
        protected void CreatePeptideHitInfosFromTargetFragmentCoveragePair(TargetFragmentCoveragesPair pair, IProSightExtendedCoreInformationProvider informationProvider, ProteinCache cache, ICollection<PeptideHitInfo> peptideHits, MassSpectrum spectrum, Tolerance fragmentTolerance)
        {
            foreach (var coverage in pair.FragmentCoverages)
            {
                foreach (var hit in coverage.Hits)
                {
                    var proteoform = hit.Proteoform.Proteoform;
                    var isoform = proteoform.BiologicalProteoform.Isoform;

                    var match = new PeptideMatch { Sequence = proteoform.Sequence };
                    match.AddScore(Scores["ProbabilityScore"].ScoreID, hit.ProbabilityScore);
                    match.AddScore(Scores["EValue"].ScoreID, hit.ExpectedValueScore);

                    var title = string.Format(">sp|{0}|{1} {2}", isoform.ProteinEntry.AccessionNumber, isoform.AccessionNumber, isoform.ProteinEntry.Description);
                    peptideHits.Add(new PeptideHitInfo
                    {
                        PeptideMatch = match,
                        Modifications = GetModificationIndexPairs(informationProvider, proteoform),
                        ProteinId = cache.AddProtein(title, isoform.Sequence ?? proteoform.Sequence)
                    });
                }
            }
        }

        /// <summary>Writes each hit's modifications onto its match (by residue position).</summary>
        protected void AddModificationsToPeptideHits(ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum)
        {
            foreach (var hits in peptideHitsBySpectrum.Values)
                foreach (var hit in hits.Where(h => h.Modifications != null))
                    foreach (var modification in hit.Modifications)
                        hit.PeptideMatch.Modifications.Add(new KeyValuePair<int, string>(modification.Index, modification.Name));
        }

        /// <summary>Adds each spectrum's matches to the collection, each assigned to its protein.</summary>
        protected void AddResultsToAssignmentCollection(PeptideSpectrumMatchesCollection collection, ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum, List<Tuple<int, FastaEntryAssignmentBase>> proteins)
        {
            var proteinsById = proteins.ToDictionary(p => p.Item1, p => p.Item2);

            foreach (var spectrumHits in peptideHitsBySpectrum.OrderBy(p => p.Key))
            {
                foreach (var hit in spectrumHits.Value)
                {
                    hit.PeptideMatch.Proteins.Add(proteinsById[hit.ProteinId]);
                    collection.Add(new KeyValuePair<int, PeptideMatch>(spectrumHits.Key, hit.PeptideMatch));
                }
            }
        }

        /// <summary>A tolerance as the PUF analysis writes it: the value, with its unit as an attribute.</summary>
        protected PufSearchParameter CreateToleranceParameter(string name, MassTolerance tolerance)
        {
            var parameter = new PufSearchParameter(name, tolerance.Tolerance.ToString(CultureInfo.InvariantCulture));
            parameter.Attributes.Add(new PufNameValuePair("unit", tolerance.Unit == MassToleranceUnit.Ppm ? "ppm" : "da"));
            return parameter;
        }

        protected PufSearchParameter CreatePtmListParameter(string name, string displayName)
        {
            return new PufSearchParameter(name, displayName);
        }

        protected abstract PeptideSpectrumMatchesCollection IdentifyPeptides(IList<MassSpectrum> spectraSent, bool isDecoy);

        protected abstract void ShowProgressToUser(int current, int total);

        protected abstract MassTolerance GetFragmentTolerance();

        protected abstract libPUF.ISearchParameters CreatePufSearchParameters();

        protected abstract void PopulateAnalysis(PufAnalysis analysis, string databaseName);

        protected abstract CustomDataField GetMCustomDataField();

        protected abstract CustomDataField GetCScoreCustomDataField();

        protected abstract CustomDataField GetCorrectedDaCustomDataField();

        protected abstract CustomDataField GetCorrectedPpmCustomDataField();
    }
}
