/*
 * Turns a data file into deconvolution targets. CreateTargets stores the reader factory and file,
 * and then hands control to the base producer through GetItems. The overridden GetSourceEnumerable
 * and DoLoopWork supply that producer's source items and per-item work. GetSourceEnumerable opens
 * the reader, fills in scan bounds and groups precursors into targets. DoLoopWork runs the
 * subclass's ProcessTarget on each group, drops groups that fail the filters, writes a comment
 * onto the rest and may split a group into one target per precursor. The progress counters are
 * shared fields, reset when the groups are built and reported through ProgressUpdated once per
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.Tools;

namespace TopDown.Deconvolution
{
    using DetectionType = TopDown.InstrumentData.DetectionType;
    using InstrumentDataType = TopDown.InstrumentData.InstrumentDataType;

    /// <summary>
    ///     Top-Down Crawler Base.
    /// </summary>
    public abstract class ThreadSafeCrawlerBase : BlockingParallelProducerBase<Target, Target>, ITargetCreator, INotifyProgressUpdated
    {
        /// <summary>
        ///     Public constructor.
        /// </summary>
        /// <param name="crawlerParameters"></param>
        /// <param name="dataReductionParameters"></param>
        /// <param name="po"></param>
        public ThreadSafeCrawlerBase(CrawlerParameters crawlerParameters, DataReductionParameters dataReductionParameters, ParallelOptions po)
            : base(po)
        {
            // The same CrawlerParameters instance is later written to, since StartScan and EndScan
            // are filled in from the file. Any other holder of this object therefore sees those
            // filled values.
            CrawlerParameters = crawlerParameters;
            DataReductionParameters = dataReductionParameters;
        }

        /// <summary>
        ///     Parameters to guide crawler execution.
        /// </summary>
        public CrawlerParameters CrawlerParameters { get; }

        /// <summary>
        ///     Deconvolution Parameters
        /// </summary>
        public DataReductionParameters DataReductionParameters { get; }

        /// <summary>
        ///     File currently being targeted
        /// </summary>
        public DataFile DataFile { get; private set; }

        /// <summary>
        ///     Factory to get data file reader for current data file
        /// </summary>
        public IInstrumentDataFileReaderFactory FileReaderFactory { get; private set; }

        /// <summary>
        ///     Event for notifying interested code when this class has made progress (*valid* even for the first 0) and at the end (100%)
        /// </summary>
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>
        ///     Create targets
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public IEnumerable<Target> CreateTargets(IInstrumentDataFileReaderFactory fileReaderFactory, DataFile dataFile, CancellationToken cancellationToken)
        {
            // GetSourceEnumerable reads these two properties, so they must be set before GetItems
            // runs; calling CreateTargets again on the same instance replaces them.
            FileReaderFactory = fileReaderFactory;
            DataFile = dataFile;

            return GetItems(cancellationToken);
        }

        /// <summary>
        ///     Create targets from one open reader
        /// </summary>
        public IEnumerable<Target> CreateTargets(IInstrumentDataFileReader dataFileReader, DataFile dataFile, CancellationToken cancellationToken)
        {
            // The wrapper lets an already-open reader go through the factory-based overload
            // unchanged.
            return CreateTargets(new OpenReaderFactory(dataFileReader), dataFile, cancellationToken);
        }

        /// <summary>
        /// Always hands back the same reader it was given; its Dispose does nothing, so the reader
        /// stays open and remains the caller's to close.
        /// </summary>
        private class OpenReaderFactory : IInstrumentDataFileReaderFactory
        {
            private readonly IInstrumentDataFileReader _reader;

            public OpenReaderFactory(IInstrumentDataFileReader reader)
            {
                _reader = reader;
            }

            public IInstrumentDataFileReader GetFileReader()
            {
                return _reader;
            }

            public void Dispose()
            {
            }
        }

        protected override IEnumerable<Target> GetSourceEnumerable()
        {
            // Checked before any reading starts, so a missing averager fails before the reader is
            // opened.
            if (CrawlerParameters.Averager == null)
            {
                throw new Exception("Averager cannot be null.");
            }

            var precursorGroupParameters = CrawlerParameters;

            var dataFileReader = FileReaderFactory.GetFileReader();
            // A bound is refilled when it is zero or still equals the value this instance filled
            // from the previous file, so each new file gets its own range. For example, a first
            // file with last scan 5000 sets EndScan to 5000; a next file ending at 4200 then
            // refills it to 4200. A bound set to any other nonzero value is kept.
            if (CrawlerParameters.StartScan == default(int) || CrawlerParameters.StartScan == _filledStartScan)
            {
                CrawlerParameters.StartScan = dataFileReader.FirstScanNumber;
                _filledStartScan = CrawlerParameters.StartScan;
            }

            if (CrawlerParameters.EndScan == default(int) || CrawlerParameters.EndScan == _filledEndScan)
            {
                CrawlerParameters.EndScan = dataFileReader.LastScanNumber;
                _filledEndScan = CrawlerParameters.EndScan;
            }

            Console.Write("Getting precursor groups ... ");
            List<Target> targets;
            // Files reporting both data sources take the nozzle-skimmer grouping by time window;
            // all others use the configured grouper, or PrecursorGrouperOriginal when none is set.
            var instrumentDataType = dataFileReader.DetectInstrumentDataMethod();
            if (instrumentDataType == InstrumentDataType.BothDataSources)
            {
                // Q-Exactive nozzle-skimmer
                var grouper = new PrecursorGrouperNozzleSkimmer();
                targets = grouper.GetPrecursorGroups(precursorGroupParameters.StartScan,
                                                     precursorGroupParameters.EndScan,
                                                     precursorGroupParameters.NozzleSkimmerTimeWindowInMin,
                                                     precursorGroupParameters.NozzleSkimmerWindowOverlapRatio).ToList();
            }
            else
            {
                var grouper = (CrawlerParameters.PrecursorGrouper == null) ? new PrecursorGrouperOriginal() : CrawlerParameters.PrecursorGrouper;
                // As in SimpleCrawler, the scans of the analyzer not in use are left out.
                var detectionType = (precursorGroupParameters.IsLoPrecursor) ? DetectionType.OrbiOrFtms : DetectionType.Low;
                // IsLoPrecursor selects OrbiOrFtms here, and its absence selects Low.
                targets = grouper.GetPrecursorGroups(precursorGroupParameters.StartScan,
                                       precursorGroupParameters.EndScan,
                                       dataFileReader,
                                       DataFile,
                                       precursorGroupParameters.PrecursorGroupTolerance,
                                       precursorGroupParameters.RetentionTimeToleranceInMin,
                                       detectionType,
                                       precursorGroupParameters.FragmentationMethodIdOverride).ToList();
            }

            // The groups are materialized with ToList so their count is known here, before any
            // per-group work starts.
            _totalPrecursorGroups = targets.Count;
            _progress = 0;

            Console.WriteLine("found {0} groups.", _totalPrecursorGroups);
            return targets;
        }

        protected abstract void ProcessTarget(Target target, CrawlerParameters crawlerParameters, InstrumentDataReduction instrumentDataReduction);

        protected override IEnumerable<Target> DoLoopWork(Target source)
        {
            InstrumentDataReduction instrumentDataReduction;

            try
            {
                // Each target gets its own reduction object, so no reduction state carries from
                // one target to the next.
                instrumentDataReduction = new InstrumentDataReduction(DataReductionParameters);
                ProcessTarget(source, CrawlerParameters, instrumentDataReduction);

                // A target that fails the filters yields nothing but still counts toward progress.
                if (!instrumentDataReduction.TargetPassesFilters(source))
                {
                    // The post-increment passes the value before increment, so three groups report
                    // 0, 1 and 2.
                    UpdateProgress(_progress++, _totalPrecursorGroups);
                    yield break;
                }

                source.Comment = GetTargetComment(source);
            }
            catch (Exception ex)
            {
                // The error is written to the console and then rethrown unchanged. As this is an
                // iterator, this happens only when the caller enumerates.
                Console.WriteLine("ERROR2: {0}", ex);
                throw;
            }

            // With partitioning on, a target with, say, three precursors yields three clones, each
            // carrying one precursor; a target without precursors is yielded as is.
            if (CrawlerParameters.ShouldPartitionPrecursors)
            {
                if (!source.HasPrecursor())
                {
                    yield return source;
                }
                else
                {
                    foreach (var precursor in source.Precursors)
                    {
                        yield return source.CloneWithDifferentPrecursor(precursor);
                    }
                }
            }
            else
            {
                yield return source;
            }

            // Progress for a passing target is reported only after the consumer has enumerated
            // every item yielded above.
            UpdateProgress(_progress++, _totalPrecursorGroups);
        }

        /// <summary>
        /// The retention range comes from MS1 scans when present, otherwise from all MS2 scans.
        /// Example: "HCD fragmentation for precursor at m/z 750.25 from retention time (min)
        /// 12.30-12.80 [ms1 scans: 5,9; ms2 scans: 6,7] with IonTrap detection." Detection stays Low (the
        /// ion trap) when there is no MS1, as in SimpleCrawler.
        /// </summary>
        private string GetTargetComment(Target target)
        {
            var mz = target.Mz;
            double min, max;
            IEnumerable<int> ms1Scans = new int[0];
            IEnumerable<int> scans;
            var detectionType = DetectionType.Low;
            var ms1 = target.GetSpectraByLevel(1).SingleOrDefault();
            var ms2s = target.GetSpectraByLevel(2).ToList();
            // The target must have at least one MS2 spectrum, or First throws; SingleOrDefault
            // also throws if there is more than one MS1 spectrum.
            var fragType = ms2s.First().FragmentationMethodId;

            if (ms1 != null)
            {
                // When an MS1 spectrum exists, the retention range and the detection type come
                // only from its scan headers.
                min = ms1.ScanHeaders.Min(s => s.RetentionTime);
                max = ms1.ScanHeaders.Max(s => s.RetentionTime);

                ms1Scans = ms1.ScanHeaders.Select(h => h.ScanIndex);
                detectionType = ms1.DetectionType;
            }
            else
            {
                min = ms2s.SelectMany(x => x.ScanHeaders).Min(s => s.RetentionTime);
                max = ms2s.SelectMany(x => x.ScanHeaders).Max(s => s.RetentionTime);
            }

            // MS2 scan indexes are listed in both cases; without MS1 the ms1 list stays empty and
            // prints as nothing.
            scans = ms2s.SelectMany(s => s.ScanHeaders).Select(h => h.ScanIndex);

            return string.Format("{0} fragmentation for precursor at m/z {1:F2} from retention time (min) {2:F2}-{3:F2} [ms1 scans: {4}; ms2 scans: {5}] with {6} detection.",
                    fragType, mz, min, max, string.Join(",", ms1Scans), string.Join(",", scans), detectionType);
        }

        private void UpdateProgress(int progress, int total)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var progressUpdated = ProgressUpdated;
            if (progressUpdated == null)
            {
                return;
            }

            var args = new ProgressUpdatedEventArgs(progress, total);
            progressUpdated(this, args);
        }

        // total
        private int _totalPrecursorGroups;

        // progress
        private int _progress;

        // scan bounds last filled in from a file
        private int? _filledStartScan;
        /// <summary>
        /// Both stay null until the first fill, so before then only a zero bound is refilled.
        /// </summary>
        private int? _filledEndScan;

        // exception
        Exception ITargetCreator.Exception => Exception;
    }
}
