/*
 * Assigns charges to single-ion measurements from their slopes, then settles ions that allow
 * several charges by matching candidate masses. Assign first gives every ion a score for each
 * plausible charge, taken from the slope-charge density matrix. It then repeatedly builds a
 * kernel-density spectrum from all remaining candidate masses and takes its strongest centroid.
 * Each ion with a candidate mass under that peak gets the matching charge. Ions with a single
 * candidate are accepted directly, and when a pass makes no progress the unresolved ions keep
 * their most likely charge. A separate Assign overload groups ions by m/z and passes
 * median-filtered slopes to the charge finder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Kernel;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.Cadmium.SpectrumCreation
{
    public class DistributedSupportChargeAssigner : IChargeAssigner
    {
        /// <summary>
        /// Supplies a default ion count in the constructor and per-group charge results in the
        /// grouping overload of Assign.
        /// </summary>
        private MultiSampleChargeFinder _chargeFinder;
        /// <summary>
        /// Gives per-charge likelihoods for a slope window in AssignMatrix.
        /// </summary>
        private SlopeChargeDensityMatrix _slopeChargeDensityMatrix;
        private ParallelOptions _parallelOptions;

        public DistributedSupportChargeAssigner(DistributedSupportChargeAssigner.Parameters parameters,
            MultiSampleChargeFinder chargeFinder, SlopeChargeDensityMatrix slopeChargeDensityMatrix,
            ParallelOptions parallelOptions)
        {
            _chargeFinder = chargeFinder;
            _slopeChargeDensityMatrix = slopeChargeDensityMatrix;
            _parallelOptions = parallelOptions;
            NumberOfAveragedIons = parameters.GetParameter<int>(DistributedSupportChargeAssigner.Parameters.NumberOfAveragedIons);
            MzTolerance = parameters.GetParameter<double>(DistributedSupportChargeAssigner.Parameters.MzTolerance);
            KdeCutoff = parameters.GetParameter<double>(DistributedSupportChargeAssigner.Parameters.KdeCutoff);
            // A count of zero, the default, lets the charge finder decide how many ions it needs.
            if (NumberOfAveragedIons == 0)
            {
                NumberOfAveragedIons = chargeFinder.FindRequiredNumberSamples();
            }
        }

        public int NumberOfAveragedIons { get; }
        public double MzTolerance { get; }
        public double KdeCutoff { get; }

        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, CancellationToken token = default, IProgress<double>? progress = null)
        {
            ParallelOptions parallelOptions = _parallelOptions;
            // Ions whose slope window has no positive likelihood for any charge are dropped here
            // and never appear in the result.
            IList<GuessedChargeAssignedIon> ungroupedGuessedChargeAssignedIons = AssignMatrix(ions).ToList();
            IList<IChargeAssignedIon> chargeAssignedIons = new List<IChargeAssignedIon>(ungroupedGuessedChargeAssignedIons.Count);

            while (ungroupedGuessedChargeAssignedIons.Count > 0)
            {
                // Each ambiguous ion contributes one candidate per charge, weighted so that its
                // scores sum to 1; every ion therefore counts once in the density.
                var temp = ungroupedGuessedChargeAssignedIons.SelectMany(SplitIons).ToArray();
                // With no weighted candidates left, the loop stops without adding the remaining
                // ions.
                if (temp.Length == 0)
                {
                    ungroupedGuessedChargeAssignedIons = Array.Empty<GuessedChargeAssignedIon>();
                    break;
                }

                // Bandwidth and binning are fixed here; only the sigma cutoff comes from
                // Parameters.
                var parameters = new KdeMassSpectrumCreator.Parameters();
                parameters.SetParameter(KdeMassSpectrumCreator.Parameters.CutoffSigma, KdeCutoff, true);
                var kernelFactory = new NormalDistFactory(new ResolutionBandwidthCalculator(140000, 200, 1));
                var binnerFactory = new BinnerFactory((minMass, maxMass, cutOffSigma) =>
                    {
                        return new FixedSampleRateBinner(0.1, minMass, maxMass, cutOffSigma);
                    }
                );
                var creator = new KdeMassSpectrumCreator(parameters, kernelFactory, binnerFactory, po:parallelOptions);
                var profileSpectrum = creator.Create(temp);
                var centroidData = new Centroider().CalculateCentroidData(profileSpectrum);
                // With no centroid there is no peak to match against, so all remaining ions keep
                // the charge with the highest likelihood.
                if (centroidData.Length == 0)
                {
                    chargeAssignedIons.AddRange(ungroupedGuessedChargeAssignedIons);
                    ungroupedGuessedChargeAssignedIons = Array.Empty<GuessedChargeAssignedIon>();
                    break;
                }
                // The strongest centroid decides which ions are resolved in this pass.
                var index = MathUtility.IndexOfMax(centroidData.GetIntensity(), d => d);
                var mz = centroidData.GetMz()[index];
                var resolution = centroidData.GetResolution()[index];
                // The window width is the peak width implied by the resolution, clamped to the
                // range 0.1 to 1. A centroid at 10000 with resolution 20000 gives 0.5, a window of
                // 9999.75 to 10000.25. Resolution 5000 would give 2, which is clamped to 1.
                var massPerCharge = mz/resolution;
                if (massPerCharge > 1)
                {
                    massPerCharge = 1;
                }
                if (massPerCharge < 0.1)
                {
                    massPerCharge = 0.1;
                }

                var massToleranceLowerBound = mz - massPerCharge/2;
                var massToleranceUpperBound = mz + massPerCharge/2;                
                var newUngroupedAssignedIons = new List<GuessedChargeAssignedIon>();
                foreach (var guessedChargeAssignedIon in ungroupedGuessedChargeAssignedIons)
                {
                    // Ions with a single candidate charge are accepted as they are in the first
                    // pass, whatever the peak.
                    if (guessedChargeAssignedIon.ChargeToScore.Count == 1)
                    {
                        chargeAssignedIons.Add(guessedChargeAssignedIon);
                    }
                    else
                    {
                        var found = false;
                        // Charges are tried in dictionary order, and the first whose mass falls in
                        // the window wins even if a later charge would also fit.
                        foreach (var chargeToScore in guessedChargeAssignedIon.ChargeToScore)
                        {
                            var possibleMass = guessedChargeAssignedIon.Mz.ConvertMzToMass(chargeToScore.Key, 1.007276466);
                            if (possibleMass >= massToleranceLowerBound && possibleMass <= massToleranceUpperBound)
                            {
                                // The collapsed ion keeps only the matched charge and its score.
                                var collapsedGuessedChargeAssignedIon = new CollapsedGuessedChargeAssignedIon(guessedChargeAssignedIon, chargeToScore);
                                chargeAssignedIons.Add(collapsedGuessedChargeAssignedIon);
                                found = true;
                                break;
                            }
                        }

                        // Unmatched ions stay for the next pass. The loop only ends because each
                        // pass removes the ions under the strongest peak, hits one of the breaks
                        // above, or keeps all remaining ions below when none match.
                        if (!found)
                        {
                            newUngroupedAssignedIons.Add(guessedChargeAssignedIon);
                        }
                    }
                }

                // No ion matched the strongest peak, so later passes would find it again; the
                // remaining ambiguous ions are kept with their most likely charge.
                if (newUngroupedAssignedIons.Count == ungroupedGuessedChargeAssignedIons.Count)
                {
                    chargeAssignedIons.AddRange(newUngroupedAssignedIons);
                    newUngroupedAssignedIons.Clear();
                }

                ungroupedGuessedChargeAssignedIons = newUngroupedAssignedIons;
            }

            return chargeAssignedIons;
        }

        /// <summary>
        /// Groups m/z-sorted ions and gives each group's ions candidate charges from their
        /// median-filtered slopes; returns null when there are no ions.
        /// </summary>
        private IEnumerable<GuessedChargeAssignedIon> Assign(IList<ISingleIon> cips)
        {
            List<double> slope = new List<double>();
            int i = 0;
            if (cips.Count < 1)
            {
                return null;
            }

            var ions = cips.ToArray();
            // Sorting places ions with close m/z next to each other, so a single forward scan can
            // grow each group.
            Array.Sort(ions, (x, y) => x.Mz.CompareTo(y.Mz));
            var lastMz = ions[0].Mz;
            var localInfo = new List<ISingleIon>();
            var allAssignedIons = new List<GuessedChargeAssignedIon>(ions.Length);
            for (int j = 0; j < ions.Length; j++)
            {
                // A group is evaluated when the next ion arrives after the group has reached
                // NumberOfAveragedIons members. The i != 0 check skips the very first ion.
                if (i % NumberOfAveragedIons == 0 && i != 0)
                {
                    var count = localInfo.Count();
                    var sortedByValue = localInfo.OrderBy(p => p.Slope);
                    // Median of the slopes. With 5 ions both indices are 2; with 4 ions they are 2
                    // and 1, and the two middle values are averaged.
                    var slopeToUse = (float) (sortedByValue.ElementAt(count/2).Slope + sortedByValue.ElementAt((count - 1)/2).Slope);
                    slopeToUse /= 2f;
                    var removeList = new List<ISingleIon>();
                    foreach (var cip in localInfo)
                    {
                        // Slopes more than a factor of 1.3 from the median are left out; a median
                        // of 10 keeps slopes from about 7.69 to 13.
                        if (cip.Slope > slopeToUse*1.3 || cip.Slope < slopeToUse/1.3)
                        {
                            removeList.Add(cip);
                        }
                    }

                    foreach (var ion in removeList)
                    {
                        localInfo.Remove(ion);
                    }

                    slope = new List<double>();
                    foreach (var cip in localInfo)
                    {
                        slope.Add(cip.Slope);
                    }

                    if (slope.Count > 0)
                    {
                        var chargeResult = _chargeFinder.FindCharge(slope);
                        var best = chargeResult.BestResult;
                        foreach (var ion in localInfo)
                        {
                            // Only charges scoring above 0.1 are kept as candidates, while the
                            // best charge comes from the finder regardless of that cutoff.
                            var scores = chargeResult.Results.Where(r => r.Score > 0.1);
                            allAssignedIons.Add(new GuessedChargeAssignedIon(ion, scores.ToDictionary(r => r.Charge, r => r.Score), best.Charge));
                        }
                    }

                    localInfo = new List<ISingleIon>();
                    slope = new List<double>();
                    i = 0;
                }

                // Starts a new group at this ion and records its m/z as the group's reference.
                if (i == 0)
                {
                    lastMz = ions[j].Mz;
                    localInfo.Add(ions[j]);
                    slope.Add(ions[j].Slope);
                    i++;
                }
                else if (ions[j].Mz < lastMz + MzTolerance)
                {
                    localInfo.Add(ions[j]);
                    slope.Add(ions[j].Slope);
                    i++;
                }
                else
                {
                    // A larger gap replaces the current group with a new one starting at this ion.
                    lastMz = ions[j].Mz;
                    localInfo = new List<ISingleIon> {ions[j]};
                    slope = new List<double> {ions[j].Slope};
                    i = 1;
                }
            }
            return allAssignedIons;
        }

        private IEnumerable<GuessedChargeAssignedIon> AssignMatrix(IList<ISingleIon> cips)
        {
            foreach (var cip in cips)
            {
                // Likelihoods come from a slope window 100 matrix steps wide, centered on the
                // ion's slope; a step of 0.01 gives slope ± 0.5.
                var range = _slopeChargeDensityMatrix.SlopeDelta * 100;
                var manyLikelyhoods = _slopeChargeDensityMatrix.GetChargeLikelihoods(cip.Slope - range / 2, cip.Slope + range / 2);
                IDictionary<int, double> likelyhoods = new Dictionary<int, double>();
                for (var index = 0; index < manyLikelyhoods.Length; index++)
                {
                    var likelyhood = manyLikelyhoods[index];
                    // Array position 0 stands for charge 1, so each index is shifted by one.
                    // Charges with non-positive likelihood are left out.
                    if(likelyhood > 0)
                        likelyhoods.Add(index + 1, likelyhood);
                }
                if (likelyhoods.Count > 0)
                {
                    // The charge with the highest likelihood becomes the ion's provisional Charge.
                    var guessed = new GuessedChargeAssignedIon(cip, likelyhoods, likelyhoods.FirstWithMax(k => k.Value).Key);
                    yield return guessed;
                }
            }
        }

        private IEnumerable<IChargeAssignedIon> SplitIons(GuessedChargeAssignedIon ion)
        {
            var chargeToScore = ion.ChargeToScore;
            // Scores are normalized per ion, so {2: 0.3, 3: 0.1} becomes 0.75 and 0.25.
            var totalScore = chargeToScore.Sum(r => r.Value);
            foreach (var chargeInfo in chargeToScore)
            {
                var score = chargeInfo.Value/totalScore;
                if (score > 0)
                {
                    yield return new WrappingChargeAssignedIon(ion, chargeInfo.Key, score, 0);
                }
            }
        }

        /// <summary>
        /// Wraps a measured ion with its candidate charges and scores. Charge selects the candidate
        /// from which Mass is computed, and the intensities and charge score are fixed constants.
        /// </summary>
        private class GuessedChargeAssignedIon : IChargeAssignedIon
        {
            private ISingleIon _ion;
            private IDictionary<int, double> _chargeToScore;

            public GuessedChargeAssignedIon(ISingleIon ion, IDictionary<int, double> chargeToScore, int charge)
            {
                _ion = ion;
                _chargeToScore = chargeToScore;
                Charge = charge;
            }

            public IDictionary<int, double> ChargeToScore
            {
                get { return _chargeToScore; }
            }

            public int ScanNumber
            {
                get { return _ion.ScanNumber; }
            }

            public int IonNumber
            {
                get { return _ion.IonNumber; }
            }

            public double Mass
            {
                // Recomputed on every read, so changing Charge changes Mass.
                get { return _ion.Mz.ConvertMzToMass(Charge, 1.007276466); }
            }

            public int Charge { get; set; }

            public double ChargeScore
            {
                get { return 0; }
            }

            public double MzIntensity
            {
                get { return 1; }
            }

            public double MassIntensity
            {
                get { return 1; }
            }

            public double Mz
            {
                get { return _ion.Mz; }
            }

            public double Slope
            {
                get { return _ion.Slope; }
            }

            public double? TimeOfBirth
            {
                get { return _ion.TimeOfBirth; }
            }

            public double? TimeOfDeath
            {
                get { return _ion.TimeOfDeath; }
            }

            public int StoriGroupId
            {
                get { return _ion.StoriGroupId; }
            }

            public double? RSquared
            {
                get { return _ion.RSquared; }
            }

            public bool IsMultiIonProduct
            {
                get { return _ion.IsMultiIonProduct; }
            }

            public double InverseInjectionTimeSeconds
            {
                get { return _ion.InverseInjectionTimeSeconds; }
            }

            public double? FrequencyCorrectionMzDistance
            {
                get { return _ion.FrequencyCorrectionMzDistance; }
            }
        }

        private class CollapsedGuessedChargeAssignedIon : GuessedChargeAssignedIon
        {
            /// <summary>
            /// Wraps an already guessed ion, so pass-through properties read through two wrappers
            /// down to the measured ion. The dictionary holds only the chosen charge, so
            /// ChargeToScore.Count is 1.
            /// </summary>
            public CollapsedGuessedChargeAssignedIon(DistributedSupportChargeAssigner.GuessedChargeAssignedIon guessedChargeAssignedIon, KeyValuePair<int, double> charge) 
                : base(guessedChargeAssignedIon, new Dictionary<int, double>(new[] {charge}), charge.Key)
            {
            }
        }

        public class Parameters : ParametersBase
        {
            public static string NumberOfAveragedIons = "NumberOfAveragedIons";
            public static string MzTolerance = "MzTolerance";
            public static string KdeCutoff = "KDECutoff";
            /// <summary>
            /// Defaults: 0 averaged ions, which lets the charge finder decide, an m/z tolerance of
            /// 5, and a KDE cutoff of 3.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(NumberOfAveragedIons, 0, false);
                SetParameter(MzTolerance, 5d, false);
                SetParameter(KdeCutoff, 3, false);
            }
        }
    }
}
