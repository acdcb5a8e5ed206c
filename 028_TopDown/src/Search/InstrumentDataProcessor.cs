/*
 * Drives one data file through a single processing run. It records the run, loads stored targets
 * or crawls new ones from the file and saves them, runs the search, saves the resulting coverages,
 * and marks the run completed or failed. The run, with its total time, is saved again whether the
 * work succeeded or threw. Progress events from the target creator and the search runner update
 * two fractions, whose average is re-raised as a percent and a data-file status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Results;
using TopDown.Tools;

namespace TopDown.Search
{
    public class InstrumentDataProcessor : INotifyProgressUpdated<DataFileStatus>
    {
        private readonly CancellationToken _cancellationToken;
        private readonly ISearchRunner _searchRunner;
        private readonly ITargetCreator _targetCreator;
        /// <summary>
        /// Each progress field holds a fraction from 0 to 1, so together they cover the crawl half
        /// and the search half of the overall percent.
        /// </summary>
        private double _crawlerProgress;
        private double _searchProgress;

        public InstrumentDataProcessor(ITargetCreator targetCreator, ISearchRunner searchRunner) : this(targetCreator, searchRunner, CancellationToken.None)
        {           
        }

        /// <summary>
        /// Subscribes to progress events only on the collaborators that are present; a null target
        /// creator or search runner just contributes no progress updates.
        /// </summary>
        public InstrumentDataProcessor(ITargetCreator targetCreator, ISearchRunner searchRunner, CancellationToken cancellationToken)
        {
            _targetCreator = targetCreator;
            _searchRunner = searchRunner;
            _cancellationToken = cancellationToken;

            if (_targetCreator != null)
            {
                _targetCreator.ProgressUpdated += CrawlerProgressUpdated;
            }

            if (_searchRunner != null)
            {
                _searchRunner.ProgressUpdated += RunnerProgressUpdated;
            }
        }

        public event EventHandler<ProgressUpdatedEventArgs<DataFileStatus>> ProgressUpdated;

        /// <summary>
        /// The steps must run in order: the run must be saved first so its Id is available when
        /// targets are inserted, targets must exist before searching, and the search hits feed the
        /// results insert.
        /// </summary>
        public void Process(Func<IInstrumentDataFileReader> fileReader, DataFile dataFile, IRepositoryFactory factory, ProcessingRun processingRun)
        {
            var sw = Stopwatch.StartNew();
            try
            {               
                // Raises an event before any work starts. On a fresh instance both fractions are
                // 0, so this reports 0 percent with Raw status.
                UpdateProgress();

                processingRun = CreateAndAddProcessingRun(dataFile, factory, processingRun);

                var targets = GetTargets(factory, dataFile, processingRun,fileReader);

                Console.WriteLine("Searching ... {0} targets.", targets.Count);

                var searchRunResult = RunSearch(processingRun, targets);

                Console.WriteLine("Saving results.");

                SaveResults(dataFile, processingRun, searchRunResult.Hits, factory);

                processingRun.Status = ProcessingRunStatus.Completed;
            }
            catch (Exception e)
            {
                // Marks the run failed and keeps the exception message, then rethrows so the
                // caller still sees the error after the finally block has stored the run.
                processingRun.Status = ProcessingRunStatus.Failed;
                processingRun.ErrorMessage = e.Message;
                Console.WriteLine("Error (InstrumentDataProcessor): {0}", e.Message);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the elapsed seconds and the final status
                // are always persisted through a fresh organization repository.
                sw.Stop();
                processingRun.TotalRunTime = sw.Elapsed.TotalSeconds;
                using (var organizationContext = factory.GetOrganizationRepository(true))
                {
                    organizationContext.SaveProcessingRun(processingRun);
                    organizationContext.Commit();
                }
            }
        }

        /// <summary>
        /// Wraps a bare data-file id in a dummy data file and delegates; with no run supplied, a
        /// new one is created.
        /// </summary>
        public void Process(Func<IInstrumentDataFileReader> fileReader, int dataFileId, IRepositoryFactory factory, ProcessingRun processingRun = null)
        {
            var dataFile = DataFile.CreateDummyDataFile(dataFileId);
            Process(fileReader, dataFile, factory, processingRun);
        }

        /// <summary>
        /// When no run is passed in, a new one is built with exactly one data-file mapping. Either
        /// way, the selected parameter sets are appended and the run is saved and committed, so it
        /// has an Id before targets are stored.
        /// </summary>
        private ProcessingRun CreateAndAddProcessingRun(DataFile dataFile,IRepositoryFactory factory , ProcessingRun processingRun = null)
        {
            if (processingRun == null)
            {
                processingRun = new ProcessingRun
                {
                    Created = DateTime.Now,
                    CreatedBy = Environment.UserDomainName
                };
                // RunSearch later calls Single on this mapping list, so a run must carry exactly
                // one data-file mapping by then.
                processingRun.DataFileMappings.Add(new ProcessingRunDataFileMapping
                {
                    ProcessingRun = processingRun,
                    DataFileId = dataFile.Id
                });
            }
            using (var organizationContext = factory.GetOrganizationRepository(true))
            {
                //load the other search settings into this processingRun just for provenance purposes. these are not actually used during the search.
                processingRun.ParameterSets.AddRange(organizationContext.GetParameterSets().Where(parameterSet => parameterSet.IsSelected));
                organizationContext.SaveProcessingRun(processingRun);
                organizationContext.Commit();
            }
            return processingRun;
        }

        private ICollection<Target> GetTargets(IRepositoryFactory factory, DataFile dataFile, ProcessingRun processingRun, Func<IInstrumentDataFileReader> getFileReader)
        {
            Console.Write("Checking for existing targets ... ");
            ICollection<Target> targets = null;
            using (var proteomicsData = factory.GetDataRepository(false))
            {
                // ToList materializes the query before the repository is disposed at the end of
                // the using block.
                targets = proteomicsData.GetTargetsForDataFile(dataFile.Id, false).ToList();
            }

            // Reusing stored targets skips crawling entirely, and the crawl fraction is set to 1.0
            // so the overall percent counts the crawl half as done.
            if (targets.Count > 0)
            {
                Console.WriteLine("found {0} targets.", targets.Count);
                _crawlerProgress = 1.0;
                return targets;
            }
          
            Console.WriteLine("none found.");
            var targetCrawlTimer = new Stopwatch();
            using (var fileReader = getFileReader())
            {
                Console.WriteLine("Crawling ...");
                targetCrawlTimer.Start();
                // ToList forces the whole crawl to finish while the file reader is still open; a
                // deferred sequence would otherwise be enumerated after the reader was disposed.
                targets = _targetCreator.CreateTargets(fileReader, dataFile, _cancellationToken).ToList();
                targetCrawlTimer.Stop();
                Console.WriteLine("Crawling run time: {0}", targetCrawlTimer.Elapsed.TimeSpanToReadableString());
            }
            
            Console.WriteLine("Saving targets.");

            // Newly crawled targets are written under the processing run's Id, which is why the
            // run had to be saved first.
            SaveTargetsAndRemoveSpectraData(dataFile, processingRun.Id, targets, factory);

            using (var organizationContext = factory.GetOrganizationRepository(true))
            {
                organizationContext.CreateTransaction();
                organizationContext.Commit();
            }
            return targets;
        }

        /// <summary>
        /// Consumes the runner's per-target results as they arrive, adding their coverages to one
        /// result and summing the decoy hit counts, score sums and log-score sums across all
        /// targets. For example, two targets with decoy counts 3 and 5 give a total of 8.
        /// </summary>
        private SearchRunResult RunSearch(ProcessingRun processingRun, IEnumerable<Target> targets)
        {
            var searchTimer = Stopwatch.StartNew();
            var result = new SearchRunResult();
            var totalHits = 0;
            double totalSumScores = 0.0;
            double totalSumLogScores = 0.0;
            foreach (var fragmentCoveragesForTarget in _searchRunner.RunSearch(targets))
            {
                result.AddHits(fragmentCoveragesForTarget.FragmentCoverages);
                totalHits += fragmentCoveragesForTarget.DecoyAggregates.DecoyHitCount;
                totalSumScores += fragmentCoveragesForTarget.DecoyAggregates.DecoySumScores;
                totalSumLogScores += fragmentCoveragesForTarget.DecoyAggregates.DecoySumLogScores;
            }
            // Single throws if the run has zero mappings or more than one, so the totals attach to
            // exactly one data file.
            processingRun.DataFileMappings.Single().DecoyAggregates = new DecoyAggregates(totalHits, totalSumScores, totalSumLogScores);
            searchTimer.Stop();
            Console.WriteLine("Searching run time: {0}", searchTimer.Elapsed.TimeSpanToReadableString());

            return result;
        }

        /// <summary>
        /// All targets go through one data repository and are committed once at the end. For each
        /// target, its spectra and neutral masses are inserted before the target itself.
        /// </summary>
        private void SaveTargetsAndRemoveSpectraData(DataFile dataFile, int processingRunId, IEnumerable<Target> targets, IRepositoryFactory factory)
        {
            using (var context = factory.GetDataRepository(true))
            {
                foreach (var target in targets)
                {
                    foreach (var s in target.GetSpectra())
                    {
                        // The `as` casts pass null for any spectrum or neutral mass that is not
                        // the concrete type.
                        context.BulkInsertSpectrum(processingRunId, s as Spectrum);
                    }
                    foreach (var nm in target.GetNeutralMasses())
                    {
                        context.BulkInsertNeutralMass(processingRunId, nm as NeutralMass);
                    }

                    context.BulkInsertTarget(processingRunId, target);
                }
                context.Commit();
            }
        }

        private void SaveResults(DataFile dataFile, ProcessingRun processingRun, ICollection<FragmentCoverage> fragmentCoverages, IRepositoryFactory factory)
        {
            using (var getDataRepository = factory.GetDataRepository(true))
            {
               
                // An empty or null result set skips the insert, but Commit still runs.
                if (fragmentCoverages != null && fragmentCoverages.Count > 0)
                {
                    getDataRepository.BulkInsertAnalysis(processingRun.Id, fragmentCoverages);
                }
                getDataRepository.Commit();
            }
        }

        /// <summary>
        /// The cast to double avoids integer division, so a report of 30 of 60 gives 0.5 rather
        /// than 0.
        /// </summary>
        private void CrawlerProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            _crawlerProgress = (double)e.Progress/e.Total;
            UpdateProgress();
        }

        private void RunnerProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            _searchProgress = (double)e.Progress / e.Total;
            UpdateProgress();
        }

        private void UpdateProgress()
        {
            // Averages the two fractions and truncates. For example, a crawl at 1.0 and a search
            // at 0.4 give (int)(0.5 × 1.4 × 100) = 70, which maps to Processed. Both at 1.0 give
            // 100, which maps to Completed.
            var progressPercent = (int)(0.5*(_crawlerProgress + _searchProgress) * 100);

            var dataFileStatus = DataFileStatus.Raw;
            if (progressPercent >= 100)
            {
                dataFileStatus = DataFileStatus.Completed;
            }
            else if (progressPercent >= 50)
            {
                dataFileStatus = DataFileStatus.Processed;
            }
            // Copying the handler to a local means a subscriber removed during the call cannot
            // null it between the check and the invocation.
            var handler = ProgressUpdated;
            var e = new ProgressUpdatedEventArgs<DataFileStatus>(progressPercent, 100, dataFileStatus);
            handler?.Invoke(this, e);
        }

        
    }
}
