/*
 * Turns the spectra sent to an identification node into search targets, runs them through the
 * top-down search engine against a SQLite candidate database, and converts the returned
 * target/fragment-coverage pairs into peptide spectrum matches. IdentifyPeptides drives this path.
 * It builds a target-to-spectrum dictionary, hands the keys to SearchTargets, then passes the
 * pairs and the same dictionary to ProcessSearchResults, which maps each pair back to its
 * spectrum. Subclasses supply the engine parameters and, for PUF output, the search object and PUF
 * parameters. Every run saves a PUF file at a path chosen from the current workflow, and hits are
 * keyed by spectrum ID before they reach the returned collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using libPUF;
using ProSightPC.Shared;
using ProSightPC.Shared.Retriever;
using log4net;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.MassSpec;
using TopDown.Biochemistry;
using TopDown.IO;
using TopDown.Interfaces;
using TopDown.Scoring.Lambda;
using TopDown.Search;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Workflow node used to translate spectra (MassSpectrum) into search targets (Target)
    /// and search results (TargetFragmentCoveragesPair) into peptide spectrum matches.
    /// </summary>
    public abstract class CandidateSearchNodeBase : SearchNodeBase
    {
        /// <summary>
        /// GetSearch runs once for each PUF experiment. CreateSearchParameters runs twice for each
        /// IdentifyPeptides call.
        /// </summary>
        protected abstract libPUF.Search GetSearch();
        protected abstract SearchParameters CreateSearchParameters();

        /// <summary>
        /// Reports an empty tolerance. The fragment tolerance actually used comes from
        /// CreateSearchParameters.
        /// </summary>
        protected override MassTolerance GetFragmentTolerance()
        {
            return MassTolerance.Empty;
        }
        /// <summary>
        /// With zero spectra, the mass-type and default-target setup are skipped and the dictionary
        /// is empty, so no search runs. The empty result is still processed, and that saves a PUF
        /// file with no experiments.
        /// </summary>
        protected override PeptideSpectrumMatchesCollection IdentifyPeptides(IList<MassSpectrum> spectraSent, bool isDecoy)
        {
            // Initial setup
            if (spectraSent.Count > 0) SetPrecursorMassType(spectraSent.First());

            var defaultTarget = new Target();
            if (spectraSent.Count > 0)
            {
                // Node parameters are updated from a target built from the first spectrum only.
                // The third argument is false here, where CreateTargetDictionary passes
                // OutputPuf.Value.
                defaultTarget = ProteomeDiscovererUtility.CreateTarget(spectraSent[0], FragmentationMethodEnumParameter2.Value, false);
                UpdateProcessingNodeParameters(defaultTarget, _informationProvider);
            }

            // Set up multithreading
            var parallelOptions = ProteomeDiscovererUtility.GetParallelOptions(MultithreadingOptionsParameter.Value);

            // Create target->spectrum dictionary
            var targetDictionary = CreateTargetDictionary(spectraSent, parallelOptions);

            // This empty collection is what ProcessSearchResults receives when no target has a
            // precursor.
            IEnumerable<TargetFragmentCoveragesPair> results = new Collection<TargetFragmentCoveragesPair>();
            // Read before the search so it is available when nothing is searched. One provider
            // serves all targets; it uses the mass type of the first key's first precursor and
            // empty modification lists.
            var fragmentTolerance = CreateSearchParameters().FragmentTolerance;
            // If there are no targets, then we have nothing to search for.
            if (targetDictionary.Count != 0)
            {
                // Create search result provider
                var candidateProvider = new SQLiteCandidateProteoformProvider(SQliteDatabase.Value, _psInfoProvider, false, true,
                    targetDictionary.Keys.First().Precursors.First().MassType, new Collection<FixedModification>(), new Collection<int>());

                // Search targets
                results = SearchTargets(targetDictionary.Keys, isDecoy, candidateProvider, parallelOptions);
            }
            SendAndLogMessage("{0} pairs returned from search.", results.Count());

            SendAndLogMessage("{0} total pairs returned from search.", results.Count());
            // The path is chosen here, and ProcessSearchResults saves to it whether or not
            // OutputPuf is set.
            var pufOutputPath = ProteomeDiscovererUtility.DetermineNextPufOutputPath(ProcessingServices.CurrentWorkflow.GetWorkflow());
            SendAndLogMessage(string.Format("Puf file path: {0})", pufOutputPath), true);
            // Convert to PeptideSpecturmMatch
            return ProcessSearchResults(results, targetDictionary, pufOutputPath, fragmentTolerance, _psInfoProvider);
        }

        /// <summary>
        /// Pairs each spectrum's target with its spectrum. Targets without a precursor are dropped,
        /// so 10 spectra with 2 lacking a precursor give 8 entries. A target equal to one already
        /// added makes TryAdd fail and throws.
        /// </summary>
        private IDictionary<Target, MassSpectrum> CreateTargetDictionary(
            IList<MassSpectrum> spectraSent,
            ParallelOptions parallelOptions)
        {
            // Concurrent so the parallel branch can add from many threads at once.
            var targetDictionary = new ConcurrentDictionary<Target, MassSpectrum>();

            // Exactly 1 runs on this thread. Any other value, including -1 for no limit, goes
            // through Parallel.ForEach.
            if (parallelOptions.MaxDegreeOfParallelism == 1)
            {
                foreach (var spectrum in spectraSent)
                {
                    var t = ProteomeDiscovererUtility.CreateTarget(spectrum, FragmentationMethodEnumParameter2.Value, OutputPuf.Value);

                    if (t.HasPrecursor() && !targetDictionary.TryAdd(t, spectrum))
                    {
                        throw new Exception("could not add to dictionary");
                    }
                }
            }
            else
            {
                Parallel.ForEach(spectraSent, parallelOptions, delegate(MassSpectrum spectrum)
                {
                    var t = ProteomeDiscovererUtility.CreateTarget(spectrum, FragmentationMethodEnumParameter2.Value, OutputPuf.Value);

                    if (t.HasPrecursor() && !targetDictionary.TryAdd(t, spectrum))
                    {
                        // Thrown inside Parallel.ForEach, so it reaches the caller wrapped in an
                        // AggregateException.
                        throw new Exception("could not add to dictionary");
                    }
                });
            }

            return targetDictionary;
        }

        private IEnumerable<TargetFragmentCoveragesPair> SearchTargets(
            IEnumerable<Target> targets,
            bool isDecoy, ICandidateProteoformProvider candidateProvider, ParallelOptions parallelOptions)
        {
            // Set up search
            var searchParameters = CreateSearchParameters();
            // Built from a fresh CreateSearchParameters result, so these are the parameters the
            // engine actually runs with.
            var lambdaModel = GetLambdaModel(_informationProvider, searchParameters);
            var searchRunner = new BasicSearchRunner(
                searchParameters,
                _psInfoProvider, candidateProvider, lambdaModel, parallelOptions,
                caching: 0); // Need to find a better way to manage cache, but will not be needed for PD workflow.

            // For a decoy pass, the total is doubled so the search fills half the step: 40 of 100
            // targets reports 40/200 = 0.2.
            searchRunner.ProgressUpdated += isDecoy ? (EventHandler<ProgressUpdatedEventArgs>)((sender, args) => ShowProgressToUser(args.Progress, args.Total * 2)) : ((sender, args) => ShowProgressToUser(args.Progress, args.Total));

            // Search targets
            return searchRunner.RunSearch(targets);
        }
        /// <summary>
        /// Maps each pair to its spectrum, turns its fragment coverages into PeptideHitInfo
        /// records, builds PUF experiments when asked, then saves the PUF file and fills the
        /// returned collection.
        /// </summary>
        private PeptideSpectrumMatchesCollection ProcessSearchResults(IEnumerable<TargetFragmentCoveragesPair> pairs,
                                                                     IDictionary<Target, MassSpectrum> targetDictionary,
                                                                     string pufOutputPath, Tolerance fragmentTolerance, IPtmGroupProvider ptmGroupProvider)
        {
            SendAndLogMessage("Begin processing {0} pairs returned from search.", pairs.Count());

            // Prepare
            PeptideSpectrumMatchesCollection assignmentCollection = new PeptideSpectrumMatchesCollection();
            // One cache for all pairs; its Proteins go to AddResultsToAssignmentCollection at the
            // end.
            ProteinCache proteinCache = new ProteinCache();

            #region Generate PSM.Puf for PSMs Use
            //these concurrent collections will allow us to store our puf DataSet and results in a thread-safe way later when PDW gets parallelized
            ConcurrentDictionary<int, ICollection<PeptideHitInfo>> pufResults = new ConcurrentDictionary<int, ICollection<PeptideHitInfo>>();
            var pufDataSet = new libPUF.DataSet();
            ConcurrentBag<Experiment> pufExperiments = new ConcurrentBag<Experiment>();

            // The indexer throws KeyNotFoundException for a target that is not a key. The variable
            // named target holds the spectrum.
            foreach (var pair in pairs)
            {
                //repeated below exactly, in function variable.  
                //If changed, make sure to change below.
                var target = targetDictionary[pair.Target];

                // Process Results
                var assignments = new List<PeptideHitInfo>();
                CreatePeptideHitInfosFromTargetFragmentCoveragePair(pair, _psInfoProvider, proteinCache, assignments, target, fragmentTolerance);

                // Only pairs whose target has level-2 spectra yield experiments and stored hits.
                // For other pairs, the assignments built above are dropped.
                if (pair.Target.HasSpectraOfLevel(2))
                {
                    if (OutputPuf.Value)
                    {
                        // A fresh search per pair, since its Results are set to this pair's
                        // results.
                        var pufSearch = GetSearch();
                        var ptmList = CreatePufSearchParameters();
                        libPUF.Results results = PufConvertUtility.Convert(pair.FragmentCoverages, ptmList, pair.Target, ptmGroupProvider);
                        pufSearch.Results = results;
                        var ex = PufConvertUtility.Convert(pair.Target, null);//I am holding off from passing the file path to PUF at this time in order to avoid invalid locking of the raw file while PD holds it
                        ex.Searches.Add(pufSearch);

                        pufExperiments.Add(ex);
                    }
                    var spectrumID = targetDictionary[pair.Target].Header.SpectrumID;
                    // One entry per spectrum ID. A second pair for the same spectrum makes TryAdd
                    // fail and throws.
                    if (!pufResults.TryAdd(spectrumID, assignments))
                    {
                        throw new Exception("Some error I didn't expect.");
                    }
                }
            }
            // ConcurrentBag guarantees no enumeration order, so experiments need not follow the
            // order of the pairs.
            foreach (var ex in pufExperiments)
            {
                pufDataSet.Experiments.Add(ex);
            }

            // Saved on every call, even when OutputPuf is off and no experiment was added.
            pufDataSet.SavePuf(pufOutputPath);
            #endregion


            SendAndLogMessage("Finished processing {0} pairs returned from search.", pairs.Count());
            // Modifications are added to the stored hits before the hits are copied into the
            // collection.
            AddModificationsToPeptideHits(pufResults);
            AddResultsToAssignmentCollection(assignmentCollection, pufResults, proteinCache.Proteins);

            return assignmentCollection;
        }

        protected override void ShowProgressToUser(int current, int total)
        {
            // The double cast keeps integer division from giving 0 until done. For example, 25 of
            // 100 gives 0.25 for the step and 0.58 overall. A total of 0 gives NaN or infinity.
            var portion = current / (double)total;
            this.ReportSingleStepProgress(portion, "Progress");
            this.ReportTotalProgress(portion + 0.33);
        }

        #region CustomDataFields
        /// <summary>
        /// These overrides hand the base class the custom data fields held in this node's fields.
        /// </summary>
        protected override CustomDataField GetMCustomDataField()
        {
            return m_customDataField;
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
        #endregion
    }
}
