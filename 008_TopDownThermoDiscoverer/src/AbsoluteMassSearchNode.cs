/*
 * Runs an absolute-mass search over a batch of spectra and produces both the node's
 * peptide-spectrum matches and a PUF file. IdentifyPeptides sets the precursor mass type and
 * tolerance, builds one set of search parameters and a lambda model, then hands each spectrum to
 * SearchSpectrum, either in a plain loop or through Parallel.ForEach. SearchSpectrum runs one
 * search per precursor against the SQLite proteoform database, wrapping the candidate provider in
 * a shuffling provider for decoy runs. It puts hits into a concurrent dictionary keyed by spectrum
 * ID and PUF experiments into a concurrent bag, both shared by every spectrum. Only after all
 * spectra are searched are the experiments saved as one PUF data set and the hits turned into the
 * returned collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using libPUF;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using TopDown.Results;
using TopDown.Search;
using TopDown.Tools;
using TopDown.Scoring.Lambda;
using TopDown.Interfaces;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using ProSightPC.Shared.Retriever;
using ProSightPC.Shared;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Contains the main method to execute a ProSightPD Absolute Mass Search Workflow
    /// </summary>
    [ProcessingNode("8192b931-675d-4468-b661-6e52a4fd87c3", Category = "Sequence Database Search", DisplayName = "ProSightPD Absolute Mass Search", MainVersion = 0, MinorVersion = 3, Visible = true, Description = "Performs an absolute mass search.")]
    [ConnectionPointDataContract("IncomingSpectra", "http://thermo.magellan.com/owl/DataTypes/MSnSpectra")]
    [ConnectionPointDataContract("OutgoingIdentifications", "http://thermo.magellan.com/owl/DataTypes/Psms", DataTypeAttributes = new[] { "http://thermo.magellan.com/owl/DataTypes/ScoredWithNativeScore", "http://thermo.magellan.com/owl/DataTypes/WithDecoys" })]
    [ConnectionPointDataContract("OutgoingIdentifications", "http://thermo.magellan.com/owl/DataTypes/Proteins")]
    [LicenseFeature(Feature = "ProSightPDBase_1_1", ShowIfNotAvailable = true, Description = "ProSightPD Base license.")]
    public class AbsoluteMassSearchNode : TargetSearchNodeBase
    {
        /// <summary>
        /// This method performs a search on a spectrum collection of several spectra.
        /// </summary>
        /// <param name="spectraSent"> The spectraSent. </param>
        /// <param name="isDecoy"> The is Decoy. </param>
        /// <returns> the spectra we sent to search </returns>
        protected override PeptideSpectrumMatchesCollection IdentifyPeptides(IList<MassSpectrum> spectraSent, bool isDecoy)
        {
            // The precursor mass type is read from the first spectrum only; an empty batch skips
            // this and leaves whatever value was set before.
            if (spectraSent.Count != 0)
            {
                this.SetPrecursorMassType(spectraSent.First());
            }

            Tolerance precursorTolerance;
            // Converted once here and passed unchanged to every spectrum's search.
            precursorTolerance = ProteomeDiscovererUtility.ConvertToTolerance(this.PrecursorSearchWindow.Value);
            
            var results = new PeptideSpectrumMatchesCollection();

            // Keyed by spectrum ID; each SearchSpectrum call adds exactly one list and fills only
            // its own list.
            var peptideHitsBySpectrum = new ConcurrentDictionary<int, ICollection<PeptideHitInfo>>();
            var cache = new ProteinCache();
            // The path is computed and logged before any searching, but the file is written only
            // after every spectrum has been searched.
            string finalPufFilepath = ProteomeDiscovererUtility.DetermineNextPufOutputPath(base.ProcessingServices.CurrentWorkflow.GetWorkflow());
            base.SendAndLogMessage(String.Format("Puf file path: {0})", finalPufFilepath), isGoodToKnow: true);
            var searchParameters = CreateSearchParameters();
            LambdaModel lambdaModel = GetLambdaModel(_informationProvider, searchParameters);

            // A temporary target built from the first spectrum, with PUF output off, is used only
            // to update the processing node parameters before the searches start.
            if (spectraSent.Count > 0)
            {
                Target tempTarget = ProteomeDiscovererUtility.CreateTarget(spectraSent[0], FragmentationMethodEnumParameter2.Value, false);
                UpdateProcessingNodeParameters(tempTarget, this._informationProvider);
            }

            // The database proteoform count is read once and given to every BasicSearchRunner
            // instead of being queried per precursor.
            int totalProteoformsInDatabase = SQLiteCandidateProteoformProvider.GetNumProteoformsInDatabase(this.SQliteDatabase.Value);
            ParallelOptions parallelOptions = ProteomeDiscovererUtility.GetParallelOptions(MultithreadingOptionsParameter.Value);
            var libPuExperiments = new ConcurrentBag<Experiment>();

            // With a parallelism of 1 the search runs on the calling thread, and progress uses the
            // zero-based index, so for 10 spectra the last report is 9/10 = 0.9.
            if (parallelOptions.MaxDegreeOfParallelism == 1)
            {
                for (int spectraIndex = 0; spectraIndex < spectraSent.Count; spectraIndex++)
                {
                    var targetSpectrum = spectraSent[spectraIndex];
                    SeachSpectrumWrapper(targetSpectrum, precursorTolerance, searchParameters, lambdaModel, peptideHitsBySpectrum, cache, libPuExperiments, isDecoy, totalProteoformsInDatabase);
                    ShowProgressToUser(spectraIndex, spectraSent.Count);
                }
            }
            else
            {
                int progressCounter = 0;
                // Every thread writes into the same dictionary, bag and protein cache; the
                // interlocked counter counts finished spectra across all threads for progress.
                Parallel.ForEach(spectraSent, parallelOptions, spectrum =>
                {
                    SeachSpectrumWrapper(spectrum, precursorTolerance, searchParameters, lambdaModel, peptideHitsBySpectrum, cache, libPuExperiments, isDecoy, totalProteoformsInDatabase);
                    Interlocked.Increment(ref progressCounter);
                    ShowProgressToUser(progressCounter, spectraSent.Count);
                });
            }

            var dataSet = new DataSet();

            // ConcurrentBag enumerates in no set order, so the experiments in the PUF data set
            // need not follow spectrum order.
            foreach (Experiment t in libPuExperiments)
            {
                dataSet.Experiments.Add(t);
            }

            // The PUF file is written before modifications are added to the hits, so these two
            // outputs are built separately from the same search.
            dataSet.SavePuf(finalPufFilepath);

            AddModificationsToPeptideHits(peptideHitsBySpectrum);

            // Hits from all spectra are converted using the proteins gathered in the shared cache.
            AddResultsToAssignmentCollection(results, peptideHitsBySpectrum, cache.Proteins);

            return results;
        }

        // Builds the libPUF description of the absolute-mass settings that accompanies each search
        // written to the PUF file.
        protected override ISearchParameters CreatePufSearchParameters()
        {
            var retObj = new AbsoluteMassSearchParameters();
            retObj.DeltaM = DeltaMMode.Value;

            // Only the string "monoisotopic" (any case) gives monoisotopic; every other precursor
            // mass type maps to average.
            retObj.IntactMassType = PrecursorMassType.ToString().ToLower() == "monoisotopic" ? libPUF.MassType.monoisotopic : libPUF.MassType.average;
            // The intact tolerance is written in the unit the user chose and the fragment tolerance,
            // limited to ppm, in ppm.
            retObj.IntactTolerance = new libPUF.Tolerance(PrecursorSearchWindow.Value.Tolerance, PrecursorSearchWindow.Value.Unit == MassToleranceUnit.Ppm ? libPUF.MassUnit.ppm : libPUF.MassUnit.Da);
            retObj.FragmentTolerance = new libPUF.Tolerance(FragmentTolerance.Value.Tolerance, libPUF.MassUnit.ppm);
            retObj.FragmentMassType = libPUF.MassType.monoisotopic;
            // Display and internal names both come from the database file name without folder or
            // extension, e.g. "human.db" gives "human".
            retObj.Database = new libPUF.Warehouse(Path.GetFileNameWithoutExtension(SQliteDatabase.Value), Path.GetFileNameWithoutExtension(SQliteDatabase.Value));

            // Hits are described by an expected-value score where low is good, with a score value
            // of "1" and a minimum match fraction of 0.1.
            var hitCriteria = new HitCriteria(1, MaximumProteinsToReturn.Value);
            hitCriteria.Score = new HCScore();
            hitCriteria.MinMatchesPercent = .1;
            retObj.HitCriteria = hitCriteria;

            retObj.HitCriteria = hitCriteria;
            retObj.HitCriteria.Score.Score = "1";
            retObj.HitCriteria.Score.Good = "low";
            retObj.HitCriteria.Score.Type = "expected";
            retObj.FixedModificationList = _fixedModificationList;

            // Maps PTM keys to display names; the biomarker node writes the same list.
            retObj.PTMList = new PTMList {
                { "phosphoadenosine", "Phosphoadenosine" },
                { "unassigned", "Unassigned" },
                { "aminoacid", "Amino acid" },
                { "dimethylation", "Dimethylation" },
                { "cysteine_glutathione_disulfide", "L-cysteine glutathione disulfide" },
                { "carboxylation", "Carboxylation" },
                { "pyruvic_acid", "Pyruvic acid" },
                { "fad", "FAD" },
                { "palmitate", "Palmitate" },
                { "double_oxidation", "Double oxidation" },
                { "diacylglycerol", "Diacylglycerol" },
                { "pyridoxal", "Pyridoxal phosphate" },
                { "phosphopantetheine_serine", "O3-phosphopantetheine-L-serine" },
                { "oxidation", "Oxidation" },
                { "lipoylation", "Lipoylation" },
                { "biotinylation", "Biotinylation" },
                { "trimethylation", "Trimethylation" },
                { "mureinyl_lysine", "N6-mureinyl-L-lysine" },
                { "phosphorylation", "Phosphorylation" },
                { "formylation", "Formylation" },
                { "acetylation", "Acetylation" },
                { "oxoalanine", "L-3-oxoalanine" },
                { "dipyrrolylmethanemethyl_cys", "dipyrrolylmethanemethyl-L-cysteine" },
                { "nitrosyl_cysteine", "S-nitrosyl-L-cysteine" },
                { "l_cystine", "L-cystine" },
                { "methyl_sulfide", "Methyl sulfide" },
                { "methylation", "Methylation (mono)" },
                { "phospho_uridine_tyrosine", "O4'-(phospho-5'-uridine)-L-tyrosine" }
            };

            return retObj;
        }

        /// <summary>
        /// Searches the spectrum wrapper.
        /// </summary>
        /// <param name="spectrum">The spectrum.</param>
        /// <param name="precursorTolerance">The precursor tolerance.</param>
        /// <param name="searchParameters">The search parameters.</param>
        /// <param name="lambdaModel">The lambda model.</param>
        /// <param name="peptideHitsBySpectrum">The peptide hits by spectrum.</param>
        /// <param name="cache">The protein cache.</param>
        /// <param name="libPuExperiments">The lib pu experiments.</param>
        /// <param name="isDecoy">if set to <c>true</c> [is decoy].</param>
        /// <param name="totalProteoformsInDatabase">The total proteoforms in database.</param>
        private void SeachSpectrumWrapper(MassSpectrum spectrum, Tolerance precursorTolerance, SearchParameters searchParameters, LambdaModel lambdaModel, ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum, ProteinCache cache, ConcurrentBag<Experiment> libPuExperiments, bool isDecoy, int totalProteoformsInDatabase)
        {
            // Forwards one spectrum to SearchSpectrum with the node's information provider; both
            // the sequential and parallel branches go through here.
            Stopwatch stopwatch = Stopwatch.StartNew();

            SearchSpectrum(spectrum, precursorTolerance, searchParameters, lambdaModel, this._informationProvider, peptideHitsBySpectrum, cache, libPuExperiments, isDecoy, totalProteoformsInDatabase);
            stopwatch.Stop();
        }

        /// <summary>
        /// Searches the spectrum.
        /// </summary>
        /// <param name="spectrum">The spectrum.</param>
        /// <param name="precursorTolerance">The precursor tolerance.</param>
        /// <param name="searchParameters">The search parameters.</param>
        /// <param name="lambdaModel">The lambda model.</param>
        /// <param name="infoProvider">The info provider.</param>
        /// <param name="peptideHitsBySpectrum">The peptide hits by spectrum.</param>
        /// <param name="cache">The protein cache.</param>
        /// <param name="libPuExperiments">The lib pu experiments.</param>
        /// <param name="isDecoy">if set to <c>true</c> [is decoy].</param>
        /// <param name="totalProteoformsInDatabase">The total proteoforms in database.</param>
        private void SearchSpectrum(MassSpectrum spectrum, Tolerance precursorTolerance, SearchParameters searchParameters, LambdaModel lambdaModel, IExtendedInformationProvider infoProvider, ConcurrentDictionary<int, ICollection<PeptideHitInfo>> peptideHitsBySpectrum, ProteinCache cache, ConcurrentBag<Experiment> libPuExperiments, bool isDecoy, int totalProteoformsInDatabase)
        {
            // The spectrum ID is the key under which this spectrum's hit list is stored.
            int spectrumId = spectrum.Header.SpectrumID;

            // The target carries the spectrum's precursors; the OutputPuf parameter is passed
            // through when building it.
            Target target = ProteomeDiscovererUtility.CreateTarget(spectrum, FragmentationMethodEnumParameter2.Value, OutputPuf.Value);

            ICollection<PeptideHitInfo> peptideHits = new List<PeptideHitInfo>();
            // TryAdd fails when the same spectrum ID appears twice in a batch; the exception then
            // ends the whole search, wrapped in an AggregateException in the parallel branch.
            if (!peptideHitsBySpectrum.TryAdd(spectrumId, peptideHits))
            {
                throw new Exception("Some error I didn't expect.");
            }

            // One search runs per precursor, so a spectrum with three precursors yields three PUF
            // experiments, while all their hits go into the same list.
            for (int i = 0; i < target.Precursors.Count(); i++)
            {
                // A new provider per precursor limits candidates to proteoforms within the
                // precursor tolerance of this precursor's mass and mass type.
                ICandidateProteoformProvider provider =  new SQLiteCandidateProteoformProvider(SQliteDatabase.Value, this._psInfoProvider, false, true, target.Precursors.ElementAt(i).Mass, target.Precursors.ElementAt(i).MassType, precursorTolerance, _fixedModificationsCollection);

                // For decoy runs the same candidates are passed through the shuffling provider, so
                // targets and decoys are drawn from the same mass window.
                if (isDecoy)
                {
                    provider = new ShufflingCandidateProteoformProvider(provider, infoProvider);
                }

                var basicSearchRunner = new BasicSearchRunner(searchParameters, infoProvider, provider, lambdaModel,totalProteoformsInDatabase: totalProteoformsInDatabase);

                TargetFragmentCoveragesPair targetFragmentCoveragesPair = basicSearchRunner.RunSearchOnPrecursor(target, target.Precursors.ElementAt(i));

                // Node hits are made only when the target has MS2 spectra; without them the
                // precursor still adds a PUF experiment below.
                if (targetFragmentCoveragesPair.Target.HasSpectraOfLevel(2))
                {
                    CreatePeptideHitInfosFromTargetFragmentCoveragePair(targetFragmentCoveragesPair, this._psInfoProvider, cache, peptideHits, spectrum, ProteomeDiscovererUtility.ConvertToTolerance(FragmentTolerance.Value));
                }

                // A fresh search record per precursor; the cast throws InvalidCastException if the
                // stored PUF parameters are not absolute-mass parameters.
                var search = new AbsoluteMassSearch { Comment = "", SearchParameters = (AbsoluteMassSearchParameters)this._pufSearchParameters };

                // Look for oddly placed ACETYLATION
                // Check the placement of the Acetylation in NTermMod
                foreach (FragmentCoverage results in targetFragmentCoveragesPair.FragmentCoverages)
                {
                    foreach (var hit in results.Hits)
                    {
                        var proteoform = hit.Proteoform.Proteoform as ChemicalProteoform;
                        if (proteoform != null && proteoform.NTerminalModification != null)
                        {
                            // An N-terminal PSI-MOD 1458 is replaced by the RESID terminal
                            // modification looked up for the first residue and placed at index 0;
                            // this runs after the hits above are created and before the PUF
                            // conversion.
                            if (proteoform.NTerminalModification.ModificationSetId == "PSI-MOD" && proteoform.NTerminalModification.ModificationId == 1458)
                            {
                                int residIdNt = TopDown.Biochemistry.TerminalModification.GetResidId(TopDown.Biochemistry.TerminalModificationTypeHack.NTerm, proteoform.Sequence[0]);
                                proteoform.NTerminalModification = null;
                                proteoform.AddModification(0, new TopDown.Biochemistry.ModificationIdentifier("RESID", residIdNt));
                            }
                        }
                    }
                }

                // Converts the fragment coverages, including the rewritten modifications, into
                // libPUF results for this precursor.
                libPUF.Results midResults = PufConvertUtility.Convert(targetFragmentCoveragesPair.FragmentCoverages, this._pufSearchParameters, target, (ProSightPC.Shared.IPtmGroupProvider)this._psInfoProvider);
                search.Results = midResults;

                // Each precursor becomes its own experiment holding exactly one search.
                Experiment experiment = PufConvertUtility.Convert(targetFragmentCoveragesPair.Target, null);
                experiment.Searches.Add(search);
                libPuExperiments.Add(experiment);
            }

            // When a spectrum has no precursors and no hits, one hit for the one-residue sequence
            // "M" is added, with an E-value of 0 and a probability score of -log10(0), which is
            // positive infinity in double arithmetic.
            if (target.Precursors.Count() == 0 && peptideHits.Count == 0)
            {
                var chemicalProteoform = new ChemicalProteoform("M");

                IEnumerable<IIndexedModification> mips = this.GetModificationIndexPairs(infoProvider, chemicalProteoform);

                const int startResidue = 0;

                PeptideMatch psm = CreatePeptideMatch(startResidue, 0, "M", mips, 0, infoProvider);
                psm.AddScore(this.Scores["ProbabilityScore"].ScoreID, -Math.Log10(0.0));
                psm.AddScore(this.Scores["EValue"].ScoreID, 0.0);
                var pephit = new PeptideHitInfo();
              var proteinDescriptionLine = String.Format(">sp|{0}|{1} {2}", "M", "M", "");
                // The cache entry uses the description ">sp|M|M " and the sequence "M".
                var proId = cache.AddProtein(proteinDescriptionLine, "M");
                pephit.ProteinId = proId;
                peptideHits.Add(new PeptideHitInfo
                {
                    PeptideMatch = psm,
                    ProteinId = proId
                });
            }

        }

        /// <summary>
        /// Gets the m custom data field.
        /// </summary>
        /// <returns>The CustomDataField.</returns>
        protected override CustomDataField GetMCustomDataField()
        {
            // This and the three getters below hand the base class this node's custom data fields.
            return this.m_customDataField;
        }

        protected override CustomDataField GetCScoreCustomDataField()
        {
            return this.cScore_customDataField;
        }

        protected override CustomDataField GetCorrectedDaCustomDataField()
        {
            return this.corrected_da_customDataField;
        }

        protected override CustomDataField GetCorrectedPpmCustomDataField()
        {
            return this.corrected_ppm_customDataField;
        }


        /// <summary>
        /// Shows the progress to user.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="total">The total.</param>
        protected override void ShowProgressToUser(int current, int total)
        {
            // Progress is the fraction done, e.g. 3 of 12 gives 0.25; IdentifyPeptides calls this
            // only inside its loops, so total is never zero here.
            double progressPercent = (double)current / total;
            this.ReportSingleStepProgress(progressPercent, "Progress");
            // Total progress is always reported as input file 1 at 1.0.
            this.ReportTotalProgressByInputFile(1, 1.0);
        }

        /// <summary>
        /// Creates a default PsoSearchParameters and sets some specific values.
        /// </summary>
        /// <returns>A <see cref="SearchParameters"/> object.</returns>
        private SearchParameters CreateSearchParameters()
        {
            // Starts from the defaults and turns on absolute mass with biomarker off; the search's
            // own decoy run stays off because decoys come from the shuffling provider in
            // SearchSpectrum.
            var retObject = SearchParameters.GetDefaultSearchParameters();
            retObject.RunDecoySearch = false;
            retObject.AbsoluteMass = true;
            retObject.Biomarker = false;

            retObject.PrecursorWindowTolerance = ProteomeDiscovererUtility.ConvertToTolerance(PrecursorSearchWindow.Value);
            retObject.FragmentTolerance = ProteomeDiscovererUtility.ConvertToTolerance(FragmentTolerance.Value);

            // Either all PSI-MOD modifications or only the fixed ones are considered, and the
            // explicit PSI-MOD ID list starts empty.
            retObject.PsiModListType = IncludeAllModifications.Value == true ? TopDown.Search.ListType.All : TopDown.Search.ListType.FixedOnly;
            retObject.PsiModListIds = new List<int>();
            retObject.DeltaM = DeltaMMode.Value;
            retObject.MaxHitsPerTarget = MaximumProteinsToReturn.Value;
            // A hit needs at least 4 matching fragments.
            retObject.MinimumMatchingFragments = 4;
            retObject.RankByCScore = false;
            return retObject;
        }
    }
}
