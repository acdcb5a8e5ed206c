/*
 * Identifies a batch of spectra in two stages. Sequence tags compiled from each spectrum's
 * fragment masses select candidate genes from the database, and a scoring search limited to those
 * genes produces the hits. IdentifyPeptides builds the shared state once: search parameters,
 * lambda model, protein cache, tag compiler, a concurrent dictionary of hits and a concurrent bag
 * of experiments. It passes this state to SearchSpectrum, which may run on several threads at
 * once. For each spectrum, tag search, gene-restricted scoring and experiment building run in that
 * order. After the loop, all experiments are saved as one output file and the stored hits are
 * turned into the returned matches.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ProSightPC.Shared;
using ProSightPC.Shared.Retriever;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Data.Constants;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Scoring.Lambda;
using TopDown.Search;
using TopDown.SequenceTag;
using TopDown.Tools;
using Target = TopDown.Target;
using TopDown.IO;
using System;
using System.Threading;
using System.Linq;
using Thermo.Magellan.Utilities;
using Thermo.Magellan.Proteomics;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Subclasses supply the second-stage settings, providers and search object through the
    /// abstract hooks. The parameters declared here configure the tag compiler.
    /// </summary>
    public abstract class SequenceTagSearchNodeBase : SearchNodeBase
    {
        /// <summary>
        /// Each parameter in this group is copied, once per batch, onto the SequenceTagCompiler
        /// property of the same name in IdentifyPeptides, so renaming one means changing both
        /// places.
        /// </summary>
        [IntegerParameter(
        Category = "2. Sequence Tag",
        DisplayName = "Amino Acid Gap",
        Description = "Maximum allowable span of amino acids without a fragment.",
        DefaultValue = "1",
        MinimumValue = "1",
        MaximumValue = "100",
        Position = 3,
        IsAdvanced = true,
        IsHidden = false)]
        public IntegerParameter AminoAcidGap;

        [IntegerParameter(
        Category = "2. Sequence Tag",
        DisplayName = "Max Tags",
        Description = "Sets the maximum value for a minimum tag size that does not trigger an “out of range” warning. Minimum tag size, specifies the minimum tag score for protein forms matched in a sequence tag search.",
        DefaultValue = "5",
        MinimumValue = "1",
        MaximumValue = "100",
        Position = 4,
        IsAdvanced = true,
        IsHidden = false)]
        public IntegerParameter MaxTags;

        [IntegerParameter(
        Category = "2. Sequence Tag",
        DisplayName = "Minimum Fragments Used",
        Description = "Minimum number of fragments required for each sequence tag.",
        DefaultValue = "1",
        MinimumValue = "1",
        MaximumValue = "100",
        Position = 5,
        IsAdvanced = true,
        IsHidden = false)]
        public IntegerParameter MinimumFragmentsUsed;

        [BooleanParameter(
        Category = "2. Sequence Tag",
        DisplayName = "Remove Water Losses",
        Description = "Removed the low mass of any pair of fragment ions separated by 18.01XXX Da (with the same tolerance as the Compiler Tolerance)",
        DefaultValue = "false",
        Position = 6)]
        public BooleanParameter RemoveWaterLosses;

        /// <summary>
        /// The displayed name differs from the field name, but the value goes unchanged to the
        /// compiler property of the same name.
        /// </summary>
        [BooleanParameter(
        Category = "2. Sequence Tag",
        DisplayName = "Consider Isobaric Dipeptide Gaps",
        Description = "Permits the compiler to allow isobaric peptide gaps (e.g., GA=Q).",
        DefaultValue = "true",
        Position = 7)]
        public BooleanParameter UseOnlySpecialDipeptideGaps;

        /// <summary>
        /// Converted to a library tolerance before it is given to the compiler.
        /// </summary>
        [MassToleranceParameter(
        Category = "2. Sequence Tag",
        DisplayName = "Compiler Tolerance",
        Description = "The permissible error, measured in ppm, between two fragment ion masses that are still considered as matching an amino acid.",
        IntendedPurpose = ParameterPurpose.FragmentTagTolerance,
        Subset = "Da|ppm",
        DefaultValue = "25 ppm",
        MinimumValue = "0.01 Da | 0.1 ppm",
        MaximumValue = "1000000 Da | 1000 ppm",
        Position = 8)]
        public MassToleranceParameter CompilerTolerance;

        /// <summary>
        /// Only the selected modification strings reach the compiler, as a list.
        /// </summary>
        [ModificationParameter(
            Category = "2. Sequence Tag",
            DisplayName = "Fixed Modifications",
            Description = "Select any known or suspected modification. Static modifications are applied universally, to every instance of the specified residue(s).",
            ModificationType = ModificationType.Modification,
            IsMultiSelect = true,
            IntendedPurpose = ParameterPurpose.FixedModifications,
            Position = 9)]
        [ParameterGroup(GroupName = "Static Modifications", IsDominant = true, IsValueUnique = true)]
        [ParameterGroup(GroupName = "Modifications", IsDominant = true, IsControlledValueUnique = true)]
        public ModificationParameter FixedModifications;
        /// <summary>
        /// Called once per batch; the result is shared by every spectrum and by the lambda model.
        /// </summary>
        protected abstract SearchParameters CreateSearchParameters();
        protected abstract Tolerance GetPrecursorSearchWindow();
        /// <summary>
        /// Called once for each spectrum that reaches experiment building.
        /// </summary>
        protected abstract libPUF.Search GetGRSearch();

        /// <summary>
        /// Read once per batch and passed to every spectrum's second stage.
        /// </summary>
        protected abstract bool GetOnlyBasic();
        /// <summary>
        /// Called once per spectrum with the gene ids from that spectrum's tag hits.
        /// </summary>
        protected abstract ICandidateProteoformProvider GetSQLiteCandidateProteoformProvider(IProSightExtendedCoreInformationProvider psInfoProvider, Collection<int> geneIds, bool onlyBasic);
        protected abstract ICandidateProteoformProvider GetICandidateProteoformProvider(IProSightExtendedCoreInformationProvider psInfoProvider);
        /// <summary>
        /// An empty batch sets no mass type and searches nothing, but still writes an output file
        /// with no experiments and returns an empty collection.
        /// </summary>
        protected override PeptideSpectrumMatchesCollection IdentifyPeptides(IList<MassSpectrum> spectraSent, bool isDecoy)
        {
            if (spectraSent.Count != 0)
            {
                // The first spectrum alone sets the precursor mass type for the whole batch.
                SetPrecursorMassType(spectraSent.First());
            }

            // Keyed by SpectrumID. It must be concurrent because the parallel branch adds entries
            // from several threads.
            ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum = new ConcurrentDictionary<int, ICollection<PeptideHitInfo>>();
            // One cache serves all spectra, and its Proteins list supplies the protein records for
            // the returned matches.
            ProteinCache cache = new ProteinCache();
            ConcurrentBag<libPUF.Experiment> libPuExperiments = new ConcurrentBag<libPUF.Experiment>();
            SearchParameters searchParameters = CreateSearchParameters();
            LambdaModel lambdaModel = GetLambdaModel(_informationProvider, searchParameters);

            bool onlyBasic = GetOnlyBasic();

            if (spectraSent.Count > 0)
            {
                // The node parameters are updated from a target built from the first spectrum
                // before any search starts.
                var target = ProteomeDiscovererUtility.CreateTarget(
                    spectraSent[0], FragmentationMethodEnumParameter2.Value, false);
                UpdateProcessingNodeParameters(target, this._informationProvider);
            }

            // The tag stage searches the whole database, with no gene list and basic forms only;
            // the second stage narrows this to the genes found.
            ICandidateProteoformProvider candidateProteoformProvider = new SQLiteCandidateProteoformProvider(SQliteDatabase.Value, _psInfoProvider, true, true, MassType.Monoisotopic, this._fixedModificationsCollection, null);

            // For a decoy run the tags are matched against shuffled sequences instead of the real
            // ones.
            if (isDecoy)
            {
                candidateProteoformProvider = new ShufflingCandidateProteoformProvider(candidateProteoformProvider,
                    _informationProvider);
            }

            // One compiler instance is shared by every spectrum, including those on parallel
            // threads.
            SequenceTagCompiler compiler = new SequenceTagCompiler
            {
                AminoAcidGap = AminoAcidGap.Value,
                MaxTags = MaxTags.Value,
                FragmentMassType = MassType.Monoisotopic,
                MinimumFragmentsUsed = MinimumFragmentsUsed.Value,
                RemoveWaterLosses = RemoveWaterLosses.Value,
                UseOnlySpecialDipeptideGaps = UseOnlySpecialDipeptideGaps.Value,
                CompilerTolerance = CompilerTolerance.Value.ConvertToTolerance(),
                FixedModifications = FixedModifications.ValueStrings.ToList()
            };

            // A degree of 1 takes the plain loop, so spectra are processed in order.
            ParallelOptions options = ProteomeDiscovererUtility.GetParallelOptions(this.MultithreadingOptionsParameter.Value);
            if (options.MaxDegreeOfParallelism == 1)
            {
                for (int i = 0; i < spectraSent.Count; i++)
                {
                    MassSpectrum thisSpectrum = spectraSent[i];
                    // Spectra without a precursor are skipped, but they still count toward
                    // progress.
                    if (thisSpectrum.HasPrecursor)
                    {
                        SearchSpectrum(thisSpectrum, searchParameters, lambdaModel, _informationProvider,
                            peptideHitsBySpectrum, cache, libPuExperiments, _psInfoProvider,
                            candidateProteoformProvider, _informationProvider, compiler, onlyBasic, isDecoy);
                    }
                    // i starts at 0, so for 4 spectra this reports 0, .25, .5 and .75.
                    ShowProgressToUser(i, spectraSent.Count);
                }
            }
            else
            {
                // Each finished spectrum bumps this counter atomically, so it reaches
                // spectraSent.Count whatever order the threads finish in.
                int progressCounter = 0;
                Parallel.ForEach(
                    spectraSent,
                    options,
                    (spectrum) =>
                    {
                        if (spectrum.HasPrecursor)
                        {
                            SearchSpectrum(spectrum, searchParameters, lambdaModel, _informationProvider,
                            peptideHitsBySpectrum, cache, libPuExperiments, _psInfoProvider,
                                candidateProteoformProvider, _informationProvider, compiler, onlyBasic, isDecoy);
                        }
                    Interlocked.Increment(ref progressCounter);
                        ShowProgressToUser(progressCounter, spectraSent.Count);
                    });
            }
            // The output path is worked out from the current workflow.
            string NextPufOutputPath = ProteomeDiscovererUtility.DetermineNextPufOutputPath(this.ProcessingServices
            .CurrentWorkflow.GetWorkflow());
            base.SendAndLogMessage(string.Format("Puf file path: {0})", NextPufOutputPath), true);
            // A ConcurrentBag gives no ordering, so experiments may be written in a different
            // order from the spectra.
            libPUF.DataSet dataset = new libPUF.DataSet();
            foreach (libPUF.Experiment libPuExperiment in libPuExperiments)
            {
                dataset.Experiments.Add(libPuExperiment);
            }
            // The file is saved before the results are built, so an exception while saving means
            // no matches are returned.
            dataset.SavePuf(NextPufOutputPath);
            // Modifications are attached to the collected hits before they are turned into
            // matches.
            AddModificationsToPeptideHits(peptideHitsBySpectrum);
            var toReturn = new PeptideSpectrumMatchesCollection();

            AddResultsToAssignmentCollection(toReturn, peptideHitsBySpectrum, cache.Proteins);
            return toReturn;
        }

        protected override CustomDataField GetMCustomDataField()
        {
            return m_customDataField;
        }
        protected override CustomDataField GetCScoreCustomDataField()
        {
            return cScore_customDataField;
        }
        protected override CustomDataField GetCorrectedDaCustomDataField()
        {
            return corrected_da_customDataField;
        }
        protected override CustomDataField GetCorrectedPpmCustomDataField()
        {
            return corrected_ppm_customDataField;
        }


        /// <summary>
        /// When the target built from a spectrum has no precursor, nothing is recorded for it: no
        /// dictionary entry and no experiment. The standard provider is cast to IAminoAcidProvider,
        /// so that cast fails for a provider that does not implement it.
        /// </summary>
        private void SearchSpectrum(MassSpectrum spectrum, SearchParameters searchParameters, LambdaModel lambdaModel, IExtendedInformationProvider infoProvider, ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum, ProteinCache cache, ConcurrentBag<libPUF.Experiment> libPuExperiments,
            IProSightExtendedCoreInformationProvider psInfoProvider, ICandidateProteoformProvider candidateProteoformProvider, ICoreInformationProvider standardInformationProvider, SequenceTagCompiler sequenceTagCompiler, bool onlyBasic, bool isDecoy)
        {
            Target target = ProteomeDiscovererUtility.CreateTarget(spectrum, FragmentationMethodEnumParameter2.Value, OutputPuf.Value);
            if (target.HasPrecursor())
            {
                // The tag hits feed both the gene list for scoring and the sequence-tag search in
                // the experiment, so this call must come first.
                List<SequenceTagHit> seqTagResults = GetSeqTagResults(target, sequenceTagCompiler, candidateProteoformProvider, standardInformationProvider, (IAminoAcidProvider)standardInformationProvider);
                TargetFragmentCoveragesPair grTagResults = GetGRTagResults(seqTagResults, onlyBasic, spectrum, searchParameters, lambdaModel, target, cache, peptideHitsBySpectrum, isDecoy);
                AddResultsToLibPufExperiments(target, libPuExperiments, seqTagResults, grTagResults);
            }
        }

        /// <summary>
        /// Each fragment becomes a monoisotopic neutral mass carrying its intensity. Tags are
        /// compiled from these masses and matched against the candidate provider, and the results
        /// are materialized into a list.
        /// </summary>
        private List<SequenceTagHit> GetSeqTagResults(Target target, SequenceTagCompiler sequenceTagCompiler, ICandidateProteoformProvider candidateProteoformProvider, ICoreInformationProvider coreInformationProvider, IAminoAcidProvider aminoAcidProvider)
        {
            NeutralMass[] fragments = target.Fragments.Select(
                frag => new NeutralMass(frag.Mass, frag.Intensity)
                {
                    MassType = MassType.Monoisotopic
                }).ToArray();

            IEnumerable<Tag> tags = sequenceTagCompiler.CompileTags
                (fragments,
                coreInformationProvider,
                aminoAcidProvider);

            SequenceTagSearch search = new SequenceTagSearch(tags, candidateProteoformProvider);
            return search.Run().ToList();
        }

        /// <summary>
        /// An empty list is registered for the spectrum before scoring, so every searched spectrum
        /// has an entry even with no hits. Adding the same SpectrumID twice throws and stops the
        /// batch.
        /// </summary>
        private TargetFragmentCoveragesPair GetGRTagResults(List<SequenceTagHit> seqTagResults, bool onlyBasic, MassSpectrum spectrum, SearchParameters searchParameters, LambdaModel lambdaModel, Target target, ProteinCache cache, ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum, bool isDecoy)
        {
            ICollection<PeptideHitInfo> peptideHitInfos = new List<PeptideHitInfo>();
            if (!peptideHitsBySpectrum.TryAdd(spectrum.Header.SpectrumID, peptideHitInfos))
            {
                throw new Exception("Some error I didn't expect.");
            }
            // One id is added per tag hit, so a gene matched by several tags appears more than
            // once.
            Collection<int> geneIds = new Collection<int>();
            foreach (SequenceTagHit seqTagResult in seqTagResults)
            {
                geneIds.Add(seqTagResult.MatchingGeneId);
            }
            var candidateProteoformProvider = GetSQLiteCandidateProteoformProvider(_psInfoProvider, geneIds, onlyBasic);
            // A decoy run scores shuffled forms of the matched genes, as the tag stage does.
            if (isDecoy)
            {
                candidateProteoformProvider = new ShufflingCandidateProteoformProvider(candidateProteoformProvider, _informationProvider);
            }
            // The runner gets a single target, and its first result is that target's pair.
            var basicResults = new BasicSearchRunner(searchParameters, _psInfoProvider, candidateProteoformProvider, lambdaModel).RunSearch(new[] { target });
            TargetFragmentCoveragesPair targetFragmentCoveragePair = basicResults.First();
            // Hit infos are created only when the target has level-2 spectra; otherwise the
            // registered list stays empty.
            if (targetFragmentCoveragePair.Target.HasSpectraOfLevel(2))
            {
                this.CreatePeptideHitInfosFromTargetFragmentCoveragePair(targetFragmentCoveragePair, _psInfoProvider,
                cache, peptideHitInfos, spectrum, GetFragmentTolerance().ConvertToTolerance());
            }
            return targetFragmentCoveragePair;
        }

        /// <summary>
        /// Each spectrum gets one experiment holding two searches, the sequence-tag search first
        /// and then the gene-restricted one. The experiment is built from the target returned by
        /// the scoring search, and new PUF parameters are created for every call.
        /// </summary>
        private void AddResultsToLibPufExperiments(Target target, ConcurrentBag<libPUF.Experiment> libPuExperiments, List<SequenceTagHit> seqTagResults, TargetFragmentCoveragesPair grTagResults)
        {
            libPUF.Search seqTagSearch = new libPUF.SequenceTagSearch();
            libPUF.Results seqTagSearchResults = PufConvertUtility.Convert(seqTagResults, target);
            seqTagSearch.Results = seqTagSearchResults;
            libPUF.Search grSearch = GetGRSearch();
            libPUF.Results grSearchResults = PufConvertUtility.Convert(grTagResults.FragmentCoverages, CreatePufSearchParameters(), target, _psInfoProvider);
            grSearch.Results = grSearchResults;
            libPUF.Experiment libPuExperiment = PufConvertUtility.Convert(grTagResults.Target, null);
            libPuExperiment.Searches.Add(seqTagSearch);
            libPuExperiment.Searches.Add(grSearch);
            libPuExperiments.Add(libPuExperiment);
        }
    }
}
