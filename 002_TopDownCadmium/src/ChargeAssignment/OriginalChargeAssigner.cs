/*
 * Assigns charges in batches: ions are sorted by m/z and gathered into runs of exactly
 * NumberOfAveragedIons ions, each within MzTolerance of the run's first ion. A full batch drops
 * slope outliers around its median slope, and the multi-sample charge finder then gives one charge
 * for all remaining ions. An ion beyond the tolerance throws away the unfilled batch and starts a
 * new one, and an unfilled batch at the end is also thrown away. Discarded, outlier and assigned
 * counts go to the optional aggregator. A cancellation request returns an empty result, and ions
 * already assigned are dropped.
 */
using System.ComponentModel;

namespace TopDown.Cadmium.ChargeAssignment
{
    public class OriginalChargeAssigner : IChargeAssigner
    {
        /// <summary>
        /// The defaults are 0 ions, which means the batch size is taken from the charge finder, and
        /// an m/z tolerance of 5.0.
        /// </summary>
        public class Parameters : ParametersBase
        {
            [CadmiumParameter(Name = "Number of Averaged Ions", Description = "The number of ions to average, ZERO means to ask the charge finder.", Type = typeof(int))]
            public static string NumberOfAveragedIons = nameof(NumberOfAveragedIons);

            [CadmiumParameter(Name = "m/z Tolerance", Description = "The tolerance to use when grouping ions by m/z.", Type = typeof(double), DecimalPlaces = 2)]
            public static string MzTolerance = nameof(MzTolerance);

            public override void EnsureDefaultValues()
            {
                SetParameter(Parameters.NumberOfAveragedIons, 0);
                SetParameter(Parameters.MzTolerance, 5.0);
            }
        }

        private ThresholdAggregator _aggregator;
        /// <summary>
        /// Settings are read once here, so later parameter changes do not affect an existing
        /// instance.
        /// </summary>
        public OriginalChargeAssigner(Parameters parameters, MultiSampleChargeFinder chargeFinder, ThresholdAggregator? aggregator = null)
        {
            NumberOfAveragedIons = parameters.GetParameter<int>(OriginalChargeAssigner.Parameters.NumberOfAveragedIons);
            MzTolerance = parameters.GetParameter<double>(OriginalChargeAssigner.Parameters.MzTolerance);
            ChargeFinder = chargeFinder;
            _aggregator = aggregator;
            if (NumberOfAveragedIons == 0)
            {
                NumberOfAveragedIons = chargeFinder.FindRequiredNumberSamples();
            }
        }

        public int NumberOfAveragedIons { get; }
        public double MzTolerance { get; }
        MultiSampleChargeFinder ChargeFinder { get; }

        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default(CancellationToken), IProgress<double>? progress = null)
        {
            int countTargetOverall = 0;
            List<double> temporarySlopeListForIterations = new List<double>();
            List<double> stackedListOfSlopes = new List<double>();

            // Returning early here keeps cipsSorted[0] below from failing on empty input.
            if (cips.Count < 1) return Array.Empty<IChargeAssignedIon>();

            var cipsSorted = cips.ToArray();
            Array.Sort<ISingleIon>(cipsSorted, delegate (ISingleIon x, ISingleIon y) { return x.Mz.CompareTo(y.Mz); });

            double tempmzTarget = cipsSorted[0].Mz;
            List<ISingleIon> temporaryListForIterations = new List<ISingleIon>();
            List<IChargeAssignedIon> toCollect = new(cipsSorted.Length);
            // At least 1, so the modulo below never divides by zero; for example, 250 ions give
            // every 2nd index and 50 ions give every index.
            var iterationProgress = Math.Max(cipsSorted.Length, 100) / 100;
            // Runs one step past the last index, so a batch completed by the last ion is still
            // processed before the loop ends.
            for (int outerScopeCounter = 0; outerScopeCounter <= cipsSorted.Length; outerScopeCounter++)
            {
                if (token.IsCancellationRequested)
                    return Array.Empty<IChargeAssignedIon>();
                // A full batch is processed when the next ion arrives, or on the extra pass after
                // the last ion.
                if (countTargetOverall % NumberOfAveragedIons == 0 && countTargetOverall != 0)
                {
                    // The median is the mean of the elements at count/2 and (count−1)/2; for
                    // example, slopes 10, 20, 30, 40 give (30 + 20) / 2 = 25, and for an odd count
                    // both indices are the same.
                    int count = temporaryListForIterations.Count;
                    var orderedSlopes = temporaryListForIterations.OrderBy(p => p.Slope);
                    var medSlope = (float)(orderedSlopes.ElementAt(count / 2).Slope + orderedSlopes.ElementAt((count - 1) / 2).Slope);
                    medSlope /= 2;

                    List<ISingleIon> RemoveSlopeOutliers = new();
                    foreach (var ion in temporaryListForIterations)
                    {
                        // For a median of 25, only slopes from about 19.23 up to 32.5 are kept.
                        if (ion.Slope > (medSlope * 1.3) || ion.Slope < (medSlope / 1.3))
                        {
                            RemoveSlopeOutliers.Add(ion);
                        }
                    }
                    _aggregator?.Increment(ThresholdEvent.RemovedAsSlopeOutlier, RemoveSlopeOutliers.Count);
                    foreach (var item in RemoveSlopeOutliers)
                    {
                        temporaryListForIterations.Remove(item);
                    }

                    temporarySlopeListForIterations = new List<double>();
                    foreach (var item in temporaryListForIterations)
                    {
                        temporarySlopeListForIterations.Add(item.Slope);
                    }

                    //CHECKS IF EMPTY...
                    if (temporarySlopeListForIterations.Count > 0)
                    {
                        // If every ion was an outlier, the batch yields nothing; each kept ion
                        // then gets the finder's best charge.
                        var funcres = ChargeFinder.FindCharge(temporarySlopeListForIterations);
                        foreach (var item in temporaryListForIterations)
                        {
                            toCollect.Add(new WrappingChargeAssignedIon(item, funcres.BestResult.Charge, 1, 1));
                        }
                        _aggregator?.Increment(ThresholdEvent.ChargeAssigned, temporaryListForIterations.Count);
                    }
                    temporaryListForIterations = new List<ISingleIon>();
                    stackedListOfSlopes = new List<double>();
                    countTargetOverall = 0;
                }

                // After a full batch was just processed the list is empty, so zero ions are
                // counted as discarded.
                if (outerScopeCounter == cipsSorted.Length)
                {
                    // A final batch left unfilled is counted as too small and discarded.
                    _aggregator?.Increment(ThresholdEvent.NotEnoughIonsInBatch, temporaryListForIterations.Count);
                    break;
                }

                // The first ion of a batch sets the m/z target that the rest are compared against;
                // because the ions are sorted, only the upper bound needs checking.
                if (countTargetOverall == 0)
                {
                    tempmzTarget = cipsSorted[outerScopeCounter].Mz;
                    temporaryListForIterations.Add(cipsSorted[outerScopeCounter]);
                    stackedListOfSlopes.Add(cipsSorted[outerScopeCounter].Slope);
                    countTargetOverall++;
                }
                else if (cipsSorted[outerScopeCounter].Mz < tempmzTarget + MzTolerance)
                {
                    // The bound is strict; for example, with a target of 1000.0 and a tolerance of
                    // 5.0, an ion at 1004.99 joins and one at 1005.0 starts a new batch.
                    temporaryListForIterations.Add(cipsSorted[outerScopeCounter]);
                    stackedListOfSlopes.Add(cipsSorted[outerScopeCounter].Slope);
                    countTargetOverall++;
                }
                else //new if all fail
                {
                    // The unfilled batch is counted as too small and dropped, and the current ion
                    // starts a new batch of one.
                    _aggregator?.Increment(ThresholdEvent.NotEnoughIonsInBatch, temporaryListForIterations.Count);
                    tempmzTarget = cipsSorted[outerScopeCounter].Mz;
                    temporaryListForIterations = new List<ISingleIon>()
                    {
                        cipsSorted[outerScopeCounter]
                    };
                    stackedListOfSlopes = new List<double>()
                    {
                        cipsSorted[outerScopeCounter].Slope
                    };
                    countTargetOverall = 1;
                }
                // The progress value is the fraction of sorted ions visited so far.
                if (progress != null && outerScopeCounter % iterationProgress == 0)
                {
                    progress.Report((double)outerScopeCounter / cipsSorted.Length);
                }
            }
            progress?.Report(1);
            return toCollect;
        }
    }
}
