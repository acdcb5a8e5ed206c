/*
 * Turns one transient's FT peaks into single-ion records. Each peak is screened on SNR and turned
 * into a STORI plot by a HeavySideSectionProcessor, which can also frequency correct it. A
 * SegmentCreator then splits the plot into segments, and the ion is kept only if its chosen
 * segment passes the time-of-death, time-of-birth and slope limits. The two ProcessTransient
 * overloads run this per-peak path, one in parallel into a ConcurrentBag with progress and
 * cancellation, the other serially in peak order. When shoulder filtering is on,
 * frequency-corrected ions are compared pairwise by m/z range and SNR, and lower-SNR ions lying
 * inside another's correction range are dropped. Parameters supplies the thresholds and flags
 * through string keys with defaults, an optional ThresholdAggregator counts rejections,
 * BuildMatrix makes the matrix the constructor takes, and StoriPlotClassifier separately labels a
 * segment list by slope pattern.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.Intrinsics.X86;
using TopDown.Tools;
using System.Threading;

namespace TopDown.Cadmium.Transients
{
    /// <summary>
    /// Holds the parameters, the matrix and an optional aggregator. Each ProcessTransient call
    /// builds fresh section and segment helpers from them, so no per-transient state is kept
    /// between calls.
    /// </summary>
    public class StoriTransientProcessor : ITransientProcessor
    {
        /// <summary>
        /// Read again on each ProcessTransient call rather than cached here, so changed values take
        /// effect on the next transient.
        /// </summary>
        private Parameters _parameters;
        /// <summary>
        /// The aggregator may be null; every use below goes through ?. so rejection counting is
        /// simply skipped then.
        /// </summary>
        public StoriTransientProcessor(Parameters parameters, HeavySideMatrix matrix,
            ThresholdAggregator? aggregator = null)
        {
            _parameters = parameters;
            _aggregator = aggregator;
            _matrix = matrix;
        }

        private ThresholdAggregator? _aggregator { get; }

        /// <summary>
        /// Shared by every HeavySideSectionProcessor this instance creates; BuildMatrix shows how
        /// one is made and the Sse41 check it applies.
        /// </summary>
        private HeavySideMatrix _matrix { get; }
        /// <summary>
        /// Parallel variant. Peaks are handled concurrently through the shared heavy and creator
        /// helpers and collected in a ConcurrentBag, so the returned order is not peak order.
        /// Progress climbs to 0.5 over the per-peak stage and then jumps to 1 after the optional
        /// shoulder filter.
        /// </summary>
        public IReadOnlyCollection<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo,
            ParallelOptions po, CancellationToken token = default, IProgress<double>? progress = null)
        {
            var minTimeOfDeath = _parameters.GetParameter<double>(Parameters.MinimumTimeOfDeath);
            var maxTimeOfBirth = _parameters.GetParameter<double>(Parameters.MaximumTimeOfBirth);
            var slopeThreshold = _parameters.GetParameter<double>(Parameters.SlopeThreshold);
            var snrThreshold = _parameters.GetParameter<double>(Parameters.SignalToNoiseThreshold);
            var fcCorrection = _parameters.GetParameter<bool>(Parameters.FcCorrection);
            var filterFcShoulderPeaks = _parameters.GetParameter<bool>(Parameters.FcFilterShoulderPeaks);
            var implementRepresentativePeakFcShoulderFilter =
                _parameters.GetParameter<bool>(Parameters.UsePythonRepresentativePeakFilter);

            // One section processor and one segment creator per call, reused for every peak of
            // this transient.
            var heavy = new HeavySideSectionProcessor(_matrix, _parameters, _aggregator);
            var creator = new SegmentCreator(_parameters, _aggregator);

            // ConcurrentBag lets parallel iterations add without locking; rejected peaks add
            // nothing, so the count can be below Peaks.Count.
            var bag = new ConcurrentBag<ISingleIon>();
            int progressCount = 0;

            // Initial progress report to kick things off
            progress?.Report(0);

            // The first lambda runs once per peak; the second runs after each peak and only feeds
            // progress.
            TaskUtility.RunParallelOrSerialForEach(transientInfo.Peaks, po, (peak, state) =>
            {
                // Cancellation only calls Break on the loop state when one is supplied; nothing
                // returns here, so the current peak is still processed and no exception is raised.
                if (token.IsCancellationRequested)
                {
                    state?.Break();
                }

                var ion = GetSingleIon(storiGroupId, peak, transientInfo, heavy, creator, snrThreshold, fcCorrection, minTimeOfDeath, maxTimeOfBirth, slopeThreshold);
                if (ion != null)
                {
                    bag.Add(ion);
                }

            }, count =>
            {
                // Report progress after processing each peak
                if (progress != null)
                {
                    // Interlocked keeps the counter exact if callbacks run concurrently. Dividing
                    // by twice the peak count caps this stage at 0.5; e.g. 40 of 80 peaks done
                    // reports 0.25.
                    Interlocked.Increment(ref progressCount);
                    // Adjust progress based on the expectation of multiple stages
                    progress.Report((double)progressCount / transientInfo.Peaks.Count / 2);
                }
            });

            // Final conversion of bag to list
            if (filterFcShoulderPeaks)
            {
                // bag.ToList() snapshots the bag in its enumeration order, and the shoulder
                // filter's outcome depends on list order (see SetRepresentativePeaks).
                var final = CreateWithoutShouldersPeaks(bag.ToList(), implementRepresentativePeakFcShoulderFilter);
                progress?.Report(1); // Ensure progress completes
                return final;
            }

            progress?.Report(1); // Ensure progress completes
            // Without shoulder filtering the bag itself is returned as the IReadOnlyCollection.
            return bag;
        }


        /// <summary>
        /// Serial variant with no progress or cancellation. Ions stay in peak order, so the
        /// order-dependent shoulder filter gives the same result for the same input. Select is
        /// deferred, so each enumeration of the result creates new SingleIon wrappers around the
        /// kept ions.
        /// </summary>
        public IEnumerable<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo)
        {
            var minTimeOfDeath = _parameters.GetParameter<double>(Parameters.MinimumTimeOfDeath);
            var maxTimeOfBirth = _parameters.GetParameter<double>(Parameters.MaximumTimeOfBirth);
            var slopeThreshold = _parameters.GetParameter<double>(Parameters.SlopeThreshold);
            var snrThreshold = _parameters.GetParameter<double>(Parameters.SignalToNoiseThreshold);
            var fcCorrection = _parameters.GetParameter<bool>(Parameters.FcCorrection);
            var filterFcShoulderPeaks = _parameters.GetParameter<bool>(Parameters.FcFilterShoulderPeaks);
            var implementRepresentativePeakFcShoulderFilter =
                _parameters.GetParameter<bool>(Parameters.UsePythonRepresentativePeakFilter);

            var heavy = new HeavySideSectionProcessor(_matrix, _parameters, _aggregator);
            var creator = new SegmentCreator(_parameters, _aggregator);

            // Capacity is the peak count, the upper bound on kept ions.
            var list = new List<ISingleIon>(transientInfo.Peaks.Count);
            for (var i = 0; i < transientInfo.Peaks.Count; i++)
            {
                var peak = transientInfo.Peaks[i];
                var ion = GetSingleIon(storiGroupId, peak, transientInfo, heavy, creator, snrThreshold, fcCorrection, minTimeOfDeath, maxTimeOfBirth, slopeThreshold);
                if (ion != null)
                {
                    list.Add(ion);
                }
            }

            if (filterFcShoulderPeaks)
            {
                list = CreateWithoutShouldersPeaks(list, implementRepresentativePeakFcShoulderFilter);
            }

            return list.Select(x => new SingleIon(x));
        }

        /// <summary>
        /// Returns a StoriPeakSingleIon or null. Each counted rejection records one aggregator
        /// event and returns at once, so an ion is counted for at most one failed check. A null
        /// STORI or a null segment returns null without any event.
        /// </summary>
        private ISingleIon? GetSingleIon(int storiGroupId, FTPeak peak, TransientInfo transientInfo,
            HeavySideSectionProcessor heavy, SegmentCreator creator, double snrThreshold, bool fcCorrection,
            double minTimeOfDeath, double maxTimeOfBirth, double slopeThreshold)
        {
            // check SNR threshold
            if (peak.SNR < snrThreshold)
            {
                // SNR is screened before any STORI work, so a low peak costs nothing further; a
                // peak exactly at the threshold passes.
                _aggregator?.Increment(ThresholdEvent.FailedSegmentSignalToNoiseCutoff);

                return null!;
            }

            // A null STORI skips straight to the final return null.
            var stori = heavy.ComputeStori(peak, transientInfo);
            if (stori != null)
            {
                try
                {
                    // FrequencyCorrectStori may replace the plot, and its second tuple item is
                    // discarded. A CorrectionWidthException rejects only this peak.
                    if (fcCorrection)
                    {
                        (stori, _) = heavy.FrequencyCorrectStori(stori, peak, transientInfo);
                    }
                }
                catch (CorrectionWidthException)
                {
                    _aggregator?.Increment(ThresholdEvent.FailedCorrectionWidthCheck);

                    return null!;
                }

                if (stori == null)
                {
                    // Throws rather than returning null, so a correction that yields no plot
                    // propagates out of GetSingleIon instead of rejecting just this peak.
                    throw new Exception("Must have a real STORI plot after frequency correction.");
                }

                // The duration threshold handed to CreateStoriSegments is fixed here: 0.5, or 0
                // when correction actually ran. The flag on the plot decides, not the fcCorrection
                // setting.
                double durationThreshold = 0.5;
                if (stori.WasFrequencyCorrectionPerformed)
                {
                    durationThreshold = 0;
                }

                var storiPeak = creator.CreateStoriSegments(peak, stori, durationThreshold);

                // CreateStoriSegments may return a different plot and peak than it was given.
                // Everything below uses these, e.g. newPeak's SNR and m/z rather than the input
                // peak's.
                var bestStoriPlot = storiPeak.StoriPlot;
                var newPeak = storiPeak.FTPeak;

                // Sample count of the chosen plot divided by AcquisitionTime, passed on as float;
                // e.g. 512 samples over 0.5 gives 1024.
                var durationUsed = bestStoriPlot.Data.Length / transientInfo.AcquisitionTime;
                // Time per plot sample, used to turn segment indices and slope into time units.
                var pointTime = transientInfo.GetPtTime(bestStoriPlot.Data.Length);

                // A null segment falls through to the final return null without an aggregator
                // event.
                var segment = creator.get_single_ion_segment(storiGroupId, transientInfo,
                    storiPeak,
                    (float)durationUsed,
                    newPeak.SNR, (float)storiPeak.StoriMax, (float)transientInfo.AcquisitionTime, pointTime);

                if (segment != null)
                {
                    // current algorithm one in the paper gives the r^2 for the whole plot and not for the segment
                    var tod = segment.Start * pointTime;
                    var tob = segment.Stop * pointTime;
                    // Slope per sample becomes slope per time unit: 3 per sample at pointTime
                    // 0.001 gives 3000.
                    var slope = segment.Slope / pointTime;

                    // Width of the frequency-correction m/z range; it stays null unless both
                    // bounds are set.
                    double? d = null;
                    if (storiPeak.StoriPlot.FrequencyCorrectHighMz is not null && storiPeak.StoriPlot.FrequencyCorrectLowMz is not null)
                    {
                        d = storiPeak.StoriPlot.FrequencyCorrectHighMz.Value -
                                    storiPeak.StoriPlot.FrequencyCorrectLowMz.Value;
                    }

                    // The ion is built before the limit checks so the aggregator can record it
                    // with its rejection event. InverseInjectionTime is 1 /
                    // InjectionTimeInSeconds, e.g. 0.05 s gives 20, or 1 when the time is null.
                    var singleIon = new StoriPeakSingleIon(storiGroupId, transientInfo.ScanNumber, newPeak.IonNumber,
                        newPeak.Mz, slope, storiPeak,
                        segment.RSquared,
                        tod,
                        tob,
                        false,
                        transientInfo.InjectionTimeInSeconds is null ? 1 : 1 / transientInfo.InjectionTimeInSeconds.Value,
                        d);

                    // The segment end (tob) must reach MinimumTimeOfDeath. With the default 0.2,
                    // tob 0.4 passes, 0.15 fails, and exactly 0.2 passes.
                    if (tob < minTimeOfDeath)
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedMinimumTimeOfDeath, singleIon);

                        return null!;
                    }

                    // The segment start (tod) must not exceed MaximumTimeOfBirth (default 0.1);
                    // equal passes.
                    if (tod > maxTimeOfBirth)
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedMaximumTimeOfBirth, singleIon);

                        return null!;
                    }

                    // check minimum slope
                    if (slope < slopeThreshold)
                    {
                        // With the default SlopeThreshold of 0, only negative slopes are rejected
                        // here.
                        _aggregator?.Increment(ThresholdEvent.FailedMinimumSlope, singleIon);

                        return null!;
                    }

                    return singleIon;
                }
            }

            return null!;
        }

        /// <summary>
        /// Splits ions into frequency-corrected StoriPeakSingleIon values and all others; only the
        /// first group is shoulder-filtered, and the rest pass unchanged.
        /// IncrementRemovedPossibleFcShoulder trims fcPeaks in place, so the flags must be computed
        /// before that call while indices still match.
        /// </summary>
        private List<ISingleIon> CreateWithoutShouldersPeaks(List<ISingleIon> ions, bool implementRepresentativePeakFcShoulderFilter)
        {
            var noFcPeaks = new List<ISingleIon>(ions.Count);
            var fcPeaks = new List<StoriPeakSingleIon>(ions.Count);
            for (int i = 0; i < ions.Count; ++i)
            {
                var ion = ions[i];
                if (ion is StoriPeakSingleIon p && p.StoriPeak.StoriPlot.WasFrequencyCorrectionPerformed)
                {
                    fcPeaks.Add(p);
                }
                else
                {
                    noFcPeaks.Add(ion);
                }
            }

            var representativePeaks = SetRepresentativePeaks(implementRepresentativePeakFcShoulderFilter, fcPeaks);
            IncrementRemovedPossibleFcShoulder(implementRepresentativePeakFcShoulderFilter, fcPeaks, representativePeaks);

            // Union puts the uncorrected ions first, then the surviving corrected ones, dropping
            // duplicates by default equality.
            return noFcPeaks.Union(fcPeaks).ToList();
        }

        /// <summary>
        /// Marks each fcPeaks entry as representative (true) or not by comparing it with its
        /// neighbours, first scanning back from i-1 and then forward from i+1. Each scan stops at
        /// the first pair where either flag is false. Because scans stop early and flags are shared
        /// across iterations, the result depends on list order.
        /// </summary>
        private bool[] SetRepresentativePeaks(bool implementRepresentativePeakFcShoulderFilter, List<StoriPeakSingleIon> fcPeaks)
        {
            var representativePeaks = new bool[fcPeaks.Count];
            for (int i = 0; i < fcPeaks.Count; ++i)
            {
                // Resets entry i, overwriting any false written here by an earlier index's forward
                // scan. After this, only i's own scans and later indices' backward scans can
                // change it.
                representativePeaks[i] = true; // default to true
                for (int j = i - 1; j >= 0; --j)
                {
                    SetIsRepresentativePeak(fcPeaks, representativePeaks, i, j,
                        implementRepresentativePeakFcShoulderFilter);
                    // The scan also stops when the neighbour was already false, even if this
                    // comparison changed nothing.
                    if (representativePeaks[i] == false || representativePeaks[j] == false)
                    {
                        break;
                    }
                }

                for (int k = i + 1; k < fcPeaks.Count; ++k)
                {
                    SetIsRepresentativePeak(fcPeaks, representativePeaks, i, k,
                        implementRepresentativePeakFcShoulderFilter);
                    if (representativePeaks[i] == false || representativePeaks[k] == false)
                    {
                        break;
                    }
                }
            }

            return representativePeaks;
        }

        /// <summary>
        /// Compares two frequency-corrected ions and may clear one flag; it never sets a flag to
        /// true. The ! on the m/z bounds relies on corrected plots having both bounds. Range tests
        /// are inclusive, because "not in range" means strictly below the low bound or above the
        /// high bound.
        /// </summary>
        private void SetIsRepresentativePeak(List<StoriPeakSingleIon> fcPeaks, bool[] representativePeaks,
            int index1, int index2, bool implementRepresentativePeakFcShoulderFilter)
        {
            var peak1SNR = fcPeaks[index1].StoriPeak.FTPeak.SNR;
            var peak1Mz = fcPeaks[index1].StoriPeak.FTPeak.Mz;
            var peak1LeftMz = fcPeaks[index1].StoriPeak.StoriPlot.FrequencyCorrectLowMz!.Value;
            var peak1RightMz = fcPeaks[index1].StoriPeak.StoriPlot.FrequencyCorrectHighMz!.Value;
            var peak2SNR = fcPeaks[index2].StoriPeak.FTPeak.SNR;
            var peak2Mz = fcPeaks[index2].StoriPeak.FTPeak.Mz;
            var peak2LeftMz = fcPeaks[index2].StoriPeak.StoriPlot.FrequencyCorrectLowMz!.Value;
            var peak2RightMz = fcPeaks[index2].StoriPeak.StoriPlot.FrequencyCorrectHighMz!.Value;
            // peak 1 is not contained in peak 2's frequency correction range
            var peak1NotInPeak2Range = peak1Mz < peak2LeftMz || peak1Mz > peak2RightMz;
            // peak 2 is not contained in peak 1's frequency correction range
            var peak2NotInPeak1Range = peak2Mz < peak1LeftMz || peak2Mz > peak1RightMz;

            // Representative-peak mode: if either peak lies in the other's range, the lower-SNR
            // peak is cleared, even when it is the one outside; on equal SNR index2 is cleared.
            // E.g. peak1 at m/z 500.000 with SNR 5 and range 499.99–500.01, and peak2 at m/z
            // 500.005 with SNR 10 and range 500.004–500.006: peak2 is in peak1's range, so peak1
            // is cleared.
            if (implementRepresentativePeakFcShoulderFilter)
            {
                if (peak1NotInPeak2Range && peak2NotInPeak1Range)
                {
                    // no possible fc shoulders
                    return;
                }
                if (peak1SNR < peak2SNR)
                {
                    representativePeaks[index1] = false;
                }
                else
                {
                    representativePeaks[index2] = false;
                }
            }
            else
            {
                // Other mode: the lower-SNR peak is cleared only if it lies inside the other's
                // range. In the example above peak1 is outside peak2's range, so nothing changes.
                if (peak1SNR < peak2SNR)
                {
                    if (!peak1NotInPeak2Range)
                    {
                        representativePeaks[index1] = false;
                    }
                }
                else
                {
                    if (!peak2NotInPeak1Range)
                    {
                        representativePeaks[index2] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Removes shoulder peaks from fcPeaks in place and counts them. Removals are collected
        /// first and applied after the scan so indices keep matching representativePeaks.
        /// </summary>
        private void IncrementRemovedPossibleFcShoulder(bool implementRepresentativePeakFcShoulderFilter, List<StoriPeakSingleIon> fcPeaks, bool[] representativePeaks)
        {
            var costlyCopy = new List<StoriPeakSingleIon>(fcPeaks.Count);
            // Representative-peak mode: a non-representative peak is removed only if some
            // representative peak's range contains its m/z and that peak has strictly higher SNR;
            // otherwise it stays despite its false flag. One event is counted per removed peak.
            if (implementRepresentativePeakFcShoulderFilter)
            {
                // remove peaks that are contained in a representative peak's fc range and have lower SNR
                for (int i = 0; i < fcPeaks.Count; ++i)
                {
                    if (representativePeaks[i] == false)
                    {
                        var shouldRemove = false;
                        var nonRepMz = fcPeaks[i].StoriPeak.FTPeak.Mz;
                        var nonRepSNR = fcPeaks[i].StoriPeak.FTPeak.SNR;
                        for (int j = 0; j < fcPeaks.Count; ++j)
                        {
                            // The j == i case never passes this test, since peak i's own flag is
                            // false.
                            if (representativePeaks[j])
                            {
                                var repSNR = fcPeaks[j].StoriPeak.FTPeak.SNR;
                                var repLeftMz = fcPeaks[j].StoriPeak.StoriPlot.FrequencyCorrectLowMz!.Value;
                                var repRightMz = fcPeaks[j].StoriPeak.StoriPlot.FrequencyCorrectHighMz!.Value;
                                // non representative peak is shouldering
                                if (nonRepMz >= repLeftMz && nonRepMz <= repRightMz && nonRepSNR < repSNR)
                                {
                                    shouldRemove = true;
                                    _aggregator?.Increment(ThresholdEvent.RemovedPossibleFcShoulder);

                                    break;
                                }
                            }
                        }

                        if (shouldRemove)
                        {
                            costlyCopy.Add(fcPeaks[i]);
                        }
                    }
                }
            }
            else
            {
                // Other mode: every non-representative peak is removed, and the event count is
                // raised once by their total.
                for (int i = 0; i < fcPeaks.Count; ++i)
                {
                    if (representativePeaks[i] == false)
                    {
                        costlyCopy.Add(fcPeaks[i]);
                    }
                }
                _aggregator?.Increment(ThresholdEvent.RemovedPossibleFcShoulder, representativePeaks.Count(c => c == false));
            }

            foreach (var copy in costlyCopy)
            {
                fcPeaks.Remove(copy);
            }
        }

        /// <summary>
        /// Builds a HeavySideMatrix of the kind the constructor takes, from FrequencyHalfWidth and
        /// TargetStoriSize (defaults 50 and 512). When Vectorize is set, a CPU without SSE4.1 makes
        /// this throw instead of falling back.
        /// </summary>
        public static HeavySideMatrix BuildMatrix(Parameters parameters)
        {
            var halfWidth = parameters.GetParameter<int>(Parameters.FrequencyHalfWidth);
            var stoliSize = parameters.GetParameter<int>(Parameters.TargetStoriSize);
            var vectorize = parameters.GetParameter<bool>(Parameters.Vectorize);
            if (vectorize && !Sse41.IsSupported)
            {
                throw new Exception("CPU must support Sse41 to provide vectorization.");
            }

            var matrix = HeavySideMatrix.Build(stoliSize, halfWidth, vectorize);

            return matrix;
        }

        /// <summary>
        /// Labels a STORI plot's linear segments by their count and by how slopes, scaled by
        /// acquisition duration, change from one segment to the next. MinimumSlope is the cut-off
        /// below which a scaled slope counts as zero.
        /// </summary>
        public class StoriPlotClassifier
        {
            /// <summary>
            /// Plot length that sets the minimum length for the first and last segments.
            /// </summary>
            private int _storiLength;

            public StoriPlotClassifier(double minimumSlope, int storiLength = 512)
            {
                MinimumSlope = minimumSlope;
                _storiLength = storiLength;
            }

            public double MinimumSlope { get; }

            /// <summary>
            /// Empty input gives Unknown. If trimming leaves no segments, or no rule below matches
            /// (e.g. two non-zero segments with a rising slope), the result is Other.
            /// </summary>
            public StoriPlotShape GetShape(IList<LinearSegment> segments, double acquisitionDuration)
            {
                // ToList copies the input, so trimming never alters the caller's list.
                var segs = segments.ToList();

                if (segs?.Count == 0)
                {
                    return StoriPlotShape.Unknown;
                }

                // Minimum edge-segment length: 15% of the plot length, truncated, so 512 gives 76.
                var oneFifthOfSamples = (int)(0.15 * _storiLength);

                // Remove start or end segment if too small to produce valid linear regression
                if (segs[0].Length < oneFifthOfSamples)
                {
                    segs.RemoveAt(0);
                }
                // Count is rechecked because removing the first segment can empty the list.
                if (segs.Count > 0 && segs[segs.Count - 1].Length < oneFifthOfSamples)
                {
                    segs.RemoveAt(segs.Count - 1);
                }

                // 1 segment - zero signal
                if (segs.Count == 1)
                {
                    var seg = segs[0];
                    if (IsSlopeZero(seg, acquisitionDuration))
                    {
                        return StoriPlotShape.ZeroSignal;
                    }

                    return StoriPlotShape.NoDecay;
                }

                // 2 segments - decay product signal or some kind of decay
                if (segs.Count == 2)
                {
                    var first = segs[0];
                    var second = segs[1];

                    // Flat then non-flat is a decay product. Falling into flat is complete decay,
                    // any other fall is partial decay, and a non-falling pair reaches Other.
                    if (IsSlopeZero(first, acquisitionDuration) && !IsSlopeZero(second, acquisitionDuration))
                    {
                        return StoriPlotShape.DecayProduct;
                    }

                    if (first.Slope > second.Slope)
                    {
                        if (!IsSlopeZero(first, acquisitionDuration) && IsSlopeZero(second, acquisitionDuration))
                        {
                            return StoriPlotShape.CompleteDecay;
                        }
                        return StoriPlotShape.PartialDecay;
                    }
                }

                // 3 segments - look for simple decay
                if (segs.Count == 3)
                {
                    var first = segs[0];
                    var second = segs[1];
                    var third = segs[2];

                    // A flat first segment longer than the edge threshold means a decay product,
                    // whatever follows.
                    if (IsSlopeZero(first, acquisitionDuration) && first.Length > oneFifthOfSamples)
                    {
                        return StoriPlotShape.DecayProduct;
                    }

                    // simple 3 segment decay
                    if (first.Slope * acquisitionDuration > second.Slope * acquisitionDuration &&
                        second.Slope * acquisitionDuration > third.Slope * acquisitionDuration)
                    {
                        if (!IsSlopeZero(first, acquisitionDuration) && !IsSlopeZero(second, acquisitionDuration) &&
                            IsSlopeZero(third, acquisitionDuration))
                        {
                            return StoriPlotShape.CompleteDecay;
                        }

                        return StoriPlotShape.PartialDecay;
                    }

                    // Falling then rising: PartialDecay unless the third scaled slope plus 5% of
                    // itself still does not exceed the second. With a positive duration this needs
                    // a negative third slope: second -10 and third -9.8 give -10.29, not above
                    // -10, so Complex. A third slope of 0 or more always gives PartialDecay.
                    if (first.Slope * acquisitionDuration > second.Slope * acquisitionDuration &&
                        second.Slope * acquisitionDuration < third.Slope * acquisitionDuration)
                    {
                        if (third.Slope * acquisitionDuration + third.Slope * acquisitionDuration * 0.05 >
                            second.Slope * acquisitionDuration)
                        {
                            return StoriPlotShape.PartialDecay;
                        }

                        return StoriPlotShape.Complex;
                    }
                }

                // more than 3 segments - likely complex
                if (segs.Count > 3)
                {
                    // Any step where a slope exceeds the previous one by more than 5% of it marks
                    // Complex: 100 then 106 is Complex (limit 105), while 100 then 104 is not.
                    // Otherwise the result is PartialDecay.
                    for (int i = 1; i < segs.Count; i++)
                    {
                        if (segs[i - 1].Slope * acquisitionDuration +
                            segs[i - 1].Slope * acquisitionDuration * 0.05 <
                            segs[i].Slope * acquisitionDuration)
                        {
                            return StoriPlotShape.Complex;
                        }
                    }

                    return StoriPlotShape.PartialDecay;
                }

                return StoriPlotShape.Other;
            }

            /// <summary>
            /// A scaled slope below MinimumSlope counts as zero, so negative slopes count as zero
            /// too; with MinimumSlope 0, only negative slopes do.
            /// </summary>
            private bool IsSlopeZero(LinearSegment segment, double acquisitionTime)
            {
                return segment.Slope * acquisitionTime < MinimumSlope;
            }
        }

        /// <summary>
        /// Each key is a static string equal to its own name and is passed to GetParameter or
        /// SetParameter. The attribute carries the display name, description, value type and
        /// decimal places. The last two keys carry only a System.ComponentModel Description
        /// attribute.
        /// </summary>
        public class Parameters : ParametersBase
        {
            [CadmiumParameter(Name = "r² Threshold", Description = "The minimum r² cutoff for the linear regression of a segment.", Type = typeof(float), DecimalPlaces = 7)]
            public static string RSquaredThreshold = nameof(RSquaredThreshold);

            [CadmiumParameter(Name = "Duration Threshold", Description = "The minimum length of a segment of a STORI plot that can be considered a viable segment (ratio of transient length 0-1).", Type = typeof(float), DecimalPlaces = 2)]
            public static string DurationThreshold = nameof(DurationThreshold);

            [CadmiumParameter(Name = "Minimum Time Of Death", Description = "The end of the best segment must be after this point.", Type = typeof(double), DecimalPlaces = 2)]
            public static string MinimumTimeOfDeath = nameof(MinimumTimeOfDeath);

            [CadmiumParameter(Name = "Maximum Time Of Birth", Description = "The start of the best segment must be before this point.", Type = typeof(double), DecimalPlaces = 2)]
            public static string MaximumTimeOfBirth = nameof(MaximumTimeOfBirth);

            [CadmiumParameter(Name = "Slope Cv", Description = "Used when detecting m to n transitions in segment creation. This is the tolerance in slopes allowable for determining if a transition (multi-ion or +1 ion event) occurred.", Type = typeof(float), DecimalPlaces = 2)]
            public static string SlopeCv = nameof(SlopeCv);

            [CadmiumParameter(Name = "Slope Threshold", Description = "The minimum slope. If a slope is below this, it’s considered to be 0, or it’s charge undeterminable.", Type = typeof(double), DecimalPlaces = 2)]
            public static string SlopeThreshold = nameof(SlopeThreshold);

            [CadmiumParameter(Name = "Signal To Noise Threshold", Description = "The minimum signal to noise for a segment to be viable. This is not the same as the peak signal to noise! It's peak SNR multiplied by the fraction of the STORI max that can be attributed to the segment.", Type = typeof(double))]
            public static string SignalToNoiseThreshold = nameof(SignalToNoiseThreshold);

            [CadmiumParameter(Name = "Frequency Half Width", Description = "The number of points on either side of the corrected FT peak after suppression and apex correction.", Type = typeof(int))]
            public static string FrequencyHalfWidth = nameof(FrequencyHalfWidth);

            [CadmiumParameter(Name = "Target Stori Size", Description = "The number of time point samples for the STORI plot.", Type = typeof(int))]
            public static string TargetStoriSize = nameof(TargetStoriSize);

            [CadmiumParameter(Name = "Heavy Side Suppress", Description = "Turns on interference suppression for the FT section before convolution.", Type = typeof(bool))]
            public static string HeavySideSuppress = nameof(HeavySideSuppress);
            [CadmiumParameter(Name = "Maximum Model Peak Width", Description = "The maximum width of the model peak, for interference reduction in FT suppression. A cutoff to ensure the model peak won't get too wide.", Type = typeof(int))]
            public static string MaxModelPeakWidth = nameof(MaxModelPeakWidth);

            [CadmiumParameter(Name = "Model Correct Width", Description = "The width on either side of the FT peak apex to try and correct.", Type = typeof(int))]
            public static string ModelCorrectWidth = nameof(ModelCorrectWidth);

            [CadmiumParameter(Name = "Heavy Side Correction Factor", Description = "The scaling that the FT section is 'corrected'. The upper bound for the magnitude of FT section within +/ SinCorrectWidth is set to (1 + this factor) of the magnitude of the peak model envelope.", Type = typeof(double), DecimalPlaces = 2)]
            public static string HeavySideCorrectionFactor = nameof(HeavySideCorrectionFactor);

            [CadmiumParameter(Name = "Update Frequency and m/z", Description = "If enabled, updates the frequency and m/z after FT section shifting and correction.", Type = typeof(bool))]
            public static string UpdateHzMz = nameof(UpdateHzMz);

            [CadmiumParameter(Name = "Kink Length", Description = "Determines the size of a bilinear kernel for kink determination. The bilinear 2nd derivative of the Stori plot is obtained by the convolution of the STORI plot with the kernel. Kinks are the local optima of the 2nd derivative.", Type = typeof(int))]
            public static string KinkLength = nameof(KinkLength);

            [CadmiumParameter(Name = "Segments Max Stepdowns", Description = "How many negative slope kinks to keep during filtering (picks the Top N highest to keep). This avoids small negative kinks leading to a more complex segment analysis.", Type = typeof(int))]
            public static string SegmentsMaxStepdowns = nameof(SegmentsMaxStepdowns);

            [CadmiumParameter(Name = "Agressive Segment Filtering", Description = "Flag to determine if non conforming segments should be thrown away aggressively.", Type = typeof(bool))]
            public static string AgressiveSegmentFiltering = nameof(AgressiveSegmentFiltering);

            [CadmiumParameter(Name = "Use Stori Plot Classifier", Description = "Flag to turn on additional STORI plot classification (for use in downstream processing).", Type = typeof(bool))]
            public static string UseStoriPlotClassifier = nameof(UseStoriPlotClassifier);

            [CadmiumParameter(Name = "Vectorize", Description = "Apply vectorization optimizations if processor is capable of running the Sse41 instruction set.", Type = typeof(bool))]
            public static string Vectorize = nameof(Vectorize);

            [CadmiumParameter(Name = "Appy Frequency Correction", Description = "Apply frequency correction to Stori processing.", Type = typeof(bool))]
            public static string FcCorrection = nameof(FcCorrection);

            [CadmiumParameter(Name = "Frequency Correction Selective Correction", Description = "Apply frequency correction to Stori processing only if it is needed.", Type = typeof(bool))]
            public static string FcSelectiveCorrection = nameof(FcSelectiveCorrection);

            [CadmiumParameter(Name = "Frequency Correction Kink Length", Description = "Determines the size of a bilinear kernel for kink determination. The bilinear 2nd derivative of the Stori plot is obtained by the convolution of the STORI plot with the kernel. Kinks are the local optima of the 2nd derivative.", Type = typeof(int))]
            public static string FcKinkLength = nameof(FcKinkLength);

            [CadmiumParameter(Name = "Frequency Correction Use Adaptive Algorithm", Description = "Flag to use an adaptive algorithm to handle data sets with different amount of frequency correction.", Type = typeof(bool))]
            public static string FcUseAdaptiveAlgorithm = nameof(FcUseAdaptiveAlgorithm);

            [CadmiumParameter(Name = "Frequency Correction Filter Shoulder Peaks", Description = "Flag to optionally remove shoulder peaks found during frequency correction.", Type = typeof(bool))]
            public static string FcFilterShoulderPeaks = nameof(FcFilterShoulderPeaks);

            [Description("Flag to optionally remove possible transitions found with another segment (e.g. 1 to 2 or 2 to 3).")]
            public static string RemovePossibleTransitions = nameof(RemovePossibleTransitions);
            [Description("Filter shoulders based using python representative peak filter")]
            public static string UsePythonRepresentativePeakFilter = nameof(UsePythonRepresentativePeakFilter);

            /// <summary>
            /// Sets every key to a default. With these defaults, frequency correction is off while
            /// shoulder filtering in representative-peak mode is on, SNR must reach 3.0, and
            /// SlopeThreshold 0.0 rejects only negative slopes.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(RSquaredThreshold, 0.996);
                SetParameter(DurationThreshold, 0.42);
                SetParameter(MinimumTimeOfDeath, 0.2);
                SetParameter(MaximumTimeOfBirth, 0.1);
                SetParameter(SlopeCv, 0.2);
                SetParameter(SlopeThreshold, 0.0);
                SetParameter(SignalToNoiseThreshold, 3.0);
                SetParameter(FrequencyHalfWidth, 50);
                SetParameter(TargetStoriSize, 512);
                SetParameter(HeavySideSuppress, true);
                SetParameter(MaxModelPeakWidth, 10);
                SetParameter(ModelCorrectWidth, 100);
                SetParameter(HeavySideCorrectionFactor, 0.2);
                SetParameter(UpdateHzMz, true);
                SetParameter(KinkLength, 30);
                SetParameter(SegmentsMaxStepdowns, 5);
                SetParameter(AgressiveSegmentFiltering, true);
                SetParameter(UseStoriPlotClassifier, false);
                SetParameter(Vectorize, true);
                SetParameter(FcCorrection, false);
                SetParameter(FcSelectiveCorrection, true);
                SetParameter(FcKinkLength, 50);
                SetParameter(FcUseAdaptiveAlgorithm, true);
                SetParameter(FcFilterShoulderPeaks, true);
                SetParameter(RemovePossibleTransitions, true);
                SetParameter(UsePythonRepresentativePeakFilter, true);
            }
        }

        /// <summary>
        /// Result type that carries the StoriPeak, so the shoulder filter can reach the FT peak's
        /// SNR and m/z and the plot's correction range. Only RSquared, IsMultiIonProduct and
        /// StoriPeak are settable, and GetSingleIon always passes false for IsMultiIonProduct.
        /// </summary>
        private class StoriPeakSingleIon : ISingleIon, IMzSlope, IHasMz
        {
            public StoriPeakSingleIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, StoriPeak storiPeak, double? rSquared = null, double? timeOfBirth = null, double? timeOfDeath = null, bool isMultiIonProduct = false, double inverseInjectionTime = 1, double? frequencyCorrectionMzDistance = null)
            {
                StoriGroupId = storiGroupId;
                ScanNumber = scanNumber;
                IonNumber = ionNumber;
                Mz = mz;
                Slope = slope;
                TimeOfBirth = timeOfBirth;
                TimeOfDeath = timeOfDeath;
                RSquared = rSquared;
                IsMultiIonProduct = isMultiIonProduct;
                InverseInjectionTimeSeconds = inverseInjectionTime;
                FrequencyCorrectionMzDistance = frequencyCorrectionMzDistance;
                StoriPeak = storiPeak;
            }

            public int StoriGroupId { get; }
            public int ScanNumber { get; }
            public int IonNumber { get; }
            public double Mz { get; }
            public double Slope { get; }
            public double? TimeOfBirth { get; }
            public double? TimeOfDeath { get; }
            public double? RSquared { get; set; }
            public bool IsMultiIonProduct { get; set; }
            public double InverseInjectionTimeSeconds { get; }
            public double? FrequencyCorrectionMzDistance { get; }
            public StoriPeak StoriPeak { get; set; }
        }
    }
}
