/*
 * Reads every stori file a provider yields, either to summarize peak counts and m/z range or to
 * run each transient through an ITransientProcessor. ValidateTransients walks the files serially.
 * ProcessDirectory reads them in parallel or serially, gathers the resulting ions in an unordered
 * bag, and then hands them to an optional StoriGroupLoader. Scans excluded by a ScanFilter are
 * reported to an optional ThresholdAggregator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Database.I2MS;
using TopDown.Cadmium.SpectrumCreation;
using TopDown.MassSpectrometry;
using TopDown.Thermo;
using TopDown.Tools;

namespace TopDown.Cadmium.Transients;

public class TransientDirectoryProcessor
{
    private readonly ThresholdAggregator _aggregator;
    public TransientDirectoryProcessor(ThresholdAggregator aggregator = null)
    {
        _aggregator = aggregator;
    }

    public TransientValidationResult ValidateTransients(IStoriBytesProvider flatBufferProvider, StoriBytesReader reader, CancellationToken token = default(CancellationToken), IProgress<double> progress = null, Func<string, bool> shouldInclude = null)
    {
        double fileCount = flatBufferProvider.GetFileCount();
        // The count comes from GetFileCount before shouldInclude is applied. Progress is therefore
        // a fraction of all files, not of the included ones.
        if (fileCount == 0.0)
        {
            throw new Exception("Couldn't find any stori files to be processed.");
        }
        int fileCounter = 0;
        long totalPeakCount = 0L;
        double minMz = double.MaxValue;
        double maxMz = double.MinValue;
        foreach (IStoriBytesInfo curFile in flatBufferProvider.GetStoriBytes(shouldInclude))
        {
            if (token.IsCancellationRequested)
            {
                // Cancellation returns null here instead of throwing, unlike ProcessDirectory.
                return null;
            }
            var storiSummaries = reader.ReadSummary(curFile);
            // Files with no peaks do not affect the range. If no file has peaks, the result keeps
            // double.MaxValue as minimum and double.MinValue as maximum.
            if (storiSummaries.PeakCount > 0L)
            {
                totalPeakCount += storiSummaries.PeakCount;
                minMz = Math.Min(minMz, storiSummaries.MinMz);
                maxMz = Math.Max(maxMz, storiSummaries.MaxMz);
            }
            progress?.Report((double)(++fileCounter) / fileCount);
        }
        return new TransientValidationResult((int)fileCount, totalPeakCount, minMz, maxMz);
    }

    public IEnumerable<ISingleIon> ProcessDirectory(IStoriBytesProvider flatBufferProvider, StoriBytesReader reader, ITransientProcessor processor, StoriGroupLoader loader = null, ScanFilter scanFilter = null, ParallelOptions po = null, CancellationToken token = default(CancellationToken), IProgress<double> progress = null, Func<string, bool> shouldInclude = null)
    {
        int flatBufferCount = flatBufferProvider.GetFileCount();
        if (flatBufferCount > 0)
        {
            ConcurrentBag<ISingleIon> ionsAgg = new ConcurrentBag<ISingleIon>();
            ConcurrentBag<Exception> exceptions = new ConcurrentBag<Exception>();
            var files = flatBufferProvider.GetStoriBytes(shouldInclude);
            TaskUtility.RunParallelOrSerialForEach(files, po, delegate(IStoriBytesInfo file, System.Threading.Tasks.ParallelLoopState state)
            {
                if (token.IsCancellationRequested)
                {
                    // Break stops only later iterations, so this file is skipped here; state is
                    // null on the serial path.
                    state?.Break();
                    return;
                }
                // Read failures are collected rather than thrown, so the other files still get
                // processed.
                TransientInfo info;
                try
                {
                    info = reader.Read(file, true, true);
                }
                catch (Exception e)
                {
                    exceptions.Add(new TopDownException("Failed to read " + file.FileName + ".", e));
                    return;
                }
                // The loader sees the total peak count before the scan filter and the filtered
                // count after it.
                loader?.LoadTotalTransientPeakCount(info);
                if (scanFilter?.Exclude(info.ScanNumber) ?? false)
                {
                    // Excluded scans are counted by their peak count.
                    _aggregator?.Increment(ThresholdEvent.ScanFilter, info.Peaks.Count);
                    return;
                }
                // Without a loader every transient is processed under scan group 1.
                int scanGroupId = 1;
                if (loader != null)
                {
                    scanGroupId = loader.Id;
                    loader.LoadFilteredTransientPeakCount(info);
                }
                foreach (ISingleIon ion in processor.ProcessTransient(scanGroupId, info))
                {
                    ionsAgg.Add(ion);
                }
            }, delegate(int count)
            {
                progress?.Report((double)count / (double)flatBufferCount);
            });
            progress?.Report(1.0);
            // Cancellation is raised before collected read errors. A cancelled run therefore
            // throws OperationCanceledException even if some reads failed.
            token.ThrowIfCancellationRequested();
            if (exceptions.Count > 0)
            {
                throw new AggregateException("Unable to read all stori files.", exceptions);
            }
            if (loader != null)
            {
                // The loader gets the ions only after every file has finished, and only if no read
                // failed.
                loader.LoadSingleIons(ionsAgg);
                ICollection<IScanInfoRange> scanInfoRanges = flatBufferProvider.GetScanInfoRanges();
                if (scanInfoRanges != null)
                {
                    loader.LoadScanInfoRanges(scanInfoRanges);
                }
            }
            return ionsAgg;
        }
        throw new Exception("Couldn't find any stori files to be processed.");
    }
}
