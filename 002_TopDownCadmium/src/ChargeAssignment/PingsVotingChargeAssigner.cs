/*
 * Assigns a charge state to each ion by binning ions on a grid of log m/z (after subtracting a
 * proton mass) against their best initial charge, then letting the bins vote on each other's
 * charges. PingChargeFinder first gives each ion candidate charges from normal slope
 * distributions, one per charge. SlopeLmzGrid pools the ions that share a (log m/z bin, charge)
 * key into a Counter of per-charge votes. Each vote round pushes every bin's votes to the bins
 * where its isotopes and neighbouring charge states would fall, weighted by a 2D Gaussian table,
 * and then replaces, trims and renormalizes the counters. The last round also drops bins whose
 * even/odd vote balance is an outlier, and each bin's winning charge and vote share are written
 * back to its ions before a probability cutoff is applied.
 */
namespace TopDown.Cadmium.ChargeAssignment
{
    using MathNet.Numerics.Distributions;
    using MathNet.Numerics.Statistics;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using TopDown.Interfaces;
    using TopDown.Tools;

    /// <summary>
    /// Each call to Assign builds a fresh charge finder, indexer, neighbour finder and grid, so no
    /// voting state carries over between calls. The fields only hold configuration.
    /// </summary>
    public class PingsVotingChargeAssigner : IChargeAssigner
    {
        /// <summary>
        /// _parameters supplies every tuning value read during Assign and is also handed to the
        /// grid. Every use of _aggregator goes through ?., so a null aggregator just skips the
        /// counting. _po is passed to each Parallel.ForEach in the charge finder and the grid.
        /// </summary>
        private Parameters _parameters;
        private ThresholdAggregator _aggregator;
        private IChargeData _chargeData;
        private ParallelOptions _po;

        /// <summary>
        /// aggregator and po are optional. Every later use of the aggregator tolerates null.
        /// </summary>
        public PingsVotingChargeAssigner(IChargeData chargeData, Parameters parameters, ThresholdAggregator aggregator = null, ParallelOptions po = null)
        {
            _chargeData = chargeData;
            _parameters = parameters;
            _aggregator = aggregator;
            _po = po;
        }
        /// <summary>
        /// The algorithm actually gets applied here
        /// </summary>
        /// <param name="cips"></param>
        /// <param name="token"></param>
        /// <param name="progress"></param>
        /// <returns></returns>
        public IChargeAssignedIon[] Assign(ISingleIon[] cips, CancellationToken token = default, IProgress<double> progress = null)
        {
            //create the class to determine the initial charge of all ions
            PingChargeFinder PingCharger = new PingChargeFinder(_chargeData, _po);

            //set up the charge and isotope neighbors
            double ppm = _parameters.GetParameter<double>(Parameters.PPM);

            
            //the indexer of (i,z) pairs into our buckets
            LmzIndexer indexer = new LmzIndexer(FindLogMinMz(cips), ppm);

            //charge neighborhood
            ZneighborFinder zneighborFinder = new ZneighborFinder(_parameters.GetParameter<int>(Parameters.MinCharge), _parameters.GetParameter<int>(Parameters.MaxCharge), _parameters.GetParameter<int>(Parameters.NumChargeNeighbors));

            //the mass pole map, matrix fill and a poll close day
            SlopeLmzGrid BChargeDecon = new SlopeLmzGrid(cips, indexer, zneighborFinder, PingCharger, _parameters, _aggregator, _po);

            // CreateGrid must run before any vote. It fills the vote counters, the per-bin ion
            // counts, the live key set and the weight table, which every round, the outlier filter
            // and AddChargesToCips read. Passing true turns each bin's starting counts into
            // percentages, so the first round votes on the same 0-100 scale as the later rounds.
            BChargeDecon.CreateGrid(true);

            //charge votes for the win
            int nVoteRounds = _parameters.GetParameter<int>(Parameters.NVoteRounds);
            // Each round owns an equal slice of the 0..1 progress range. With 5 rounds the
            // multiplier is 0.2, so round r = 2 reports from 0.4 up to 0.6.
            var progressMultiplier = 1.0 / nVoteRounds;

            for (int r = 0; r < nVoteRounds; r++)
            {
                // Cancellation is checked here only between rounds. A round cut short inside the
                // poll returns without touching the counters, and this check then returns an empty
                // array rather than partial charges.
                if (token.IsCancellationRequested)
                {
                    return Array.Empty<IChargeAssignedIon>();
                }
                // Rounds must run in order, because each poll reads the counters that the previous
                // round replaced, trimmed and normalized.
                BChargeDecon.UpdateCounterByVote(_parameters, token, progress, r * progressMultiplier, progressMultiplier);
                // The even/odd outlier filter runs once, after the last round's votes. Removed
                // bins therefore vote in every round and lose their charge only in the final
                // result.
                if (r == nVoteRounds - 1)
                {
                    BChargeDecon.FilterByAlternatingVoteOutliers(_parameters, token, progress, r * progressMultiplier, progressMultiplier);
                }
            }

            //put charges and updated LMZs into cips
            var outputcips = BChargeDecon.AddChargesToCips();
            // The output holds only ions that passed the initial charge finder and the minimum
            // initial charge. Ions of bins dropped for too few ions or as outliers carry charge 0
            // and score 0. With zero rounds the array is returned as is: charges come straight
            // from the normalized initial counts, and neither the probability cutoff nor the
            // ChargeAssigned count is applied.
            if (nVoteRounds == 0)
            {
                return outputcips;
            }

            // With the default cutoff of 0.5, a bin whose winning charge holds 60 of its 100
            // normalized votes gives its ions a score of 0.6, and they pass. Ions of a bin scored
            // 0.4 are set to charge 0 and left out of the returned array.
            var ret = FilterIons(outputcips, _parameters.GetParameter<double>(Parameters.ProbabilityCutoff));

            //return the modified cips
            _aggregator?.Increment(ThresholdEvent.ChargeAssigned, ret.Length);
            return ret;
        }

        /// <summary>
        /// A quick function to find the minimum lmz among all input CIPs.
        /// </summary>
        /// <param name="cips"></param>
        /// <returns>The minimum lmz</returns>
        private static double FindLogMinMz(ISingleIon[] cips)
        {
            //Yikes, just gotta loop through them all.
            double minMz = Double.MaxValue;
            // The smallest m/z minus the proton mass becomes index 0 of the LmzIndexer. ProcessCIP
            // subtracts the same 1.00728, so every ion's own bin index is 0 or greater. Each
            // element's Mz is read, so a null entry throws here.
            for (int i = 0; i < cips.Length; i++)
            {
                minMz = Math.Min(minMz, cips[i].Mz);
            }
            //Subtract a proton for good measure.
            return Math.Log(minMz-1.00728);
        }

        /// <summary>
        /// Keeps the cips whose charge score reaches the cutoff; the others get a charge of 0.
        /// </summary>
        /// <param name="cips"></param>
        /// <param name="probabilityCutoff"></param>
        /// <returns>The cips that passed the cutoff</returns>
        public IChargeAssignedIon[] FilterIons(IndexedLmzSingleIon[] cips, double probabilityCutoff)
        {
            List<IChargeAssignedIon> passedIons = new List<IChargeAssignedIon>();
            for (int i = 0; i < cips.Length; i++)
            {
                // ChargeScore is the winning charge's share of its bin's votes, taken from
                // GetWinnerStats, so it lies between 0 and 1. Ions of removed bins carry 0 and
                // fail any positive cutoff.
                if (cips[i].ChargeScore >= probabilityCutoff)
                {
                    passedIons.Add(cips[i]);
                }
                else
                {
                    // Only ions that still held a charge are counted as failing the cutoff. Ions
                    // of dropped bins already have charge 0 from AddChargesToCips and were counted
                    // under the bin-removal events.
                    if (cips[i].Charge > 0)
                    {
                        _aggregator?.Increment(ThresholdEvent.FailedVotingProbabilityCutoff, 1);
                    }
                    // Failing ions are changed in place. The caller's array still holds them with
                    // charge 0 even though they are left out of the result.
                    cips[i].Charge = 0;
                }
            }
            return passedIons.ToArray();
        }

        /// <summary>
        /// Copies the list into an array and runs the array overload. The resulting array is
        /// returned as an IEnumerable.
        /// </summary>
        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default, IProgress<double> progress = null)
        {
            ISingleIon[] cipArray = cips.ToArray();
            return Assign(cipArray, token, progress);
        }

        /// <summary>
        /// Wraps an input ion and adds the assignment state: the log value used for binning, the
        /// bin key (LMzIndex, ZIndex), the candidate charges from the slope check, and the charge
        /// and score written back after voting. Scan, m/z, slope and the other ion data are read
        /// through OriginalIon on each access.
        /// </summary>
        public class IndexedLmzSingleIon : IChargeAssignedIon, ISingleIon, IMzSlope, IHasMz, ISpectralIon, IMzCharge, IMzMassIntensity
        {
            public IndexedLmzSingleIon(ISingleIon originalIon, int[] chargeRange)
            {
                this.OriginalIon = originalIon;
                this.ChargeRange = chargeRange;
            }
            public int ScanNumber => OriginalIon.ScanNumber;

            public int IonNumber => OriginalIon.IonNumber;

            public double Mz => OriginalIon.Mz;

            /// <summary>
            /// Natural log of m/z minus the proton mass 1.00728. ProcessCIP sets it once.
            /// </summary>
            public double LMz { get; set; }

            public double Slope => OriginalIon.Slope;

            public ISingleIon OriginalIon { get; }
            /// <summary>
            /// Charge starts as the best candidate from ProcessCIP. AddChargesToCips overwrites it
            /// with the bin's winner, or sets it to 0, and FilterIons can also set it to 0.
            /// </summary>
            public int Charge { get; set; }
            public double ChargeScore { get; set; }
            /// <summary>
            /// LMzIndex and ZIndex together form the grid key of the ion's bin. ZIndex is the best
            /// initial charge itself, so the grid's second axis is in charge units.
            /// </summary>
            public int LMzIndex { get; set; }
            public int ZIndex { get; set; }
            /// <summary>
            /// Candidate charges from ProcessCIP, in the order the result set lists them. Counter
            /// reads this as ChargeRange.Length consecutive charges starting at ChargeRange[0].
            /// </summary>
            public int[] ChargeRange { get; }
            public double? TimeOfBirth => OriginalIon.TimeOfBirth;

            public double? TimeOfDeath => OriginalIon.TimeOfDeath;

            public double? RSquared => OriginalIon.RSquared;

            /// <summary>
            /// Both intensities are the constant 1, whatever the original ion holds.
            /// </summary>
            public double MzIntensity => 1;

            public double MassIntensity => 1;

            public int StoriGroupId => OriginalIon.StoriGroupId;

            public bool IsMultiIonProduct => OriginalIon.IsMultiIonProduct;

            public double InverseInjectionTimeSeconds => OriginalIon.InverseInjectionTimeSeconds;

            public double? FrequencyCorrectionMzDistance => OriginalIon.FrequencyCorrectionMzDistance;
        }

        /// <summary>
        /// Gives each ion its first candidate charges from its slope alone, using one normal
        /// distribution of slopes per charge taken from IChargeData.
        /// </summary>
        public class PingChargeFinder
        {
            IChargeData _chargeData;
            readonly ParallelOptions _po;

            public PingChargeFinder(IChargeData chargeData, ParallelOptions po)
            {
                this._chargeData = chargeData;
                this._po = po;
            }

            /// <summary>
            /// Processes each cip removing the harmonics and setting a charge.
            /// </summary>
            /// <param name="singleIon"></param>
            /// <param name="lMZIndexer"></param>
            /// <returns>cip with charge states added</returns>
            public IndexedLmzSingleIon ProcessCIP(ISingleIon singleIon, LmzIndexer lMZIndexer)
            {
                //do the actual work here
                double[] chargeProbs = new double[_chargeData.SingleChargeDatas.Count];
                // Each charge's distribution adds its density at this ion's slope into slot Charge
                // - 1. The charges in SingleChargeDatas must therefore run from 1 to the list
                // count; a charge outside that range indexes past the array and throws.
                Parallel.ForEach(_chargeData.SingleChargeDatas, _po, singleChargeData =>
                {
                    double singlemean = singleChargeData.Mean;
                    double singlesd = singleChargeData.StandardDeviation;
                    Normal snormal = new Normal(singlemean, singlesd);
                    chargeProbs[singleChargeData.Charge - 1] += snormal.Density(singleIon.Slope);
                });
                // Scaling so that the largest density becomes 100 makes the cut of 10 below a
                // relative one: a charge needs at least a tenth of the best charge's density. If
                // every density is 0, the division yields NaN, no slot passes, and null is
                // returned.
                double maxProb = chargeProbs.Max();
                ////You need to normalize, or the distributions will be biased.
                chargeProbs = chargeProbs.Select(x => x / maxProb*100).ToArray();

                //So at this point, we have a distribution of masses. Lets select the top N charge states as candidates,
                //and cut off any that are below a threshold like 10
                IList<IChargeFinderResult> initial = new List<IChargeFinderResult>();
                // The loop starts at slot 1 and stops before the last slot, so charge 1 and the
                // highest listed charge are never candidates. Example: scaled values [5, 40, 100,
                // 8] give candidate charge 2 (40) and charge 3 (100); slots 0 and 3 are not
                // tested.
                for (int z = 1; z < chargeProbs.Length - 1; z++)
                {
                    if (chargeProbs[z] > 10)
                    {
                        initial.Add(new ChargeFinderResult(z + 1, chargeProbs[z]));
                    }
                }
                // The ion's starting Charge and ZIndex both come from the result set's BestResult.
                // ChargeRange keeps all candidates for the bin's initial vote counter.
                if (initial.Count > 0)
                {
                    ChargeFinderResultSet resultSet = new ChargeFinderResultSet(initial);
                    double lmz = Math.Log(singleIon.Mz -1.00728);
                    int lmzIndex = lMZIndexer.GetIndex(lmz);
                    var IndexedLMZSingleIon = new IndexedLmzSingleIon(singleIon, resultSet.Results.Select(x => x.Charge).ToArray())
                    {
                        Charge = resultSet.BestResult.Charge,
                        LMz = lmz,
                        LMzIndex = lmzIndex,
                        ZIndex = resultSet.BestResult.Charge
                    };
                    return IndexedLMZSingleIon;
                }
                // Null marks an ion with no candidate charge. CreateGrid counts it under
                // FailedMinimumCharge and leaves it out of everything that follows.
                return null;
            }
        }
        /// <summary>
        /// Computes the isotopic neighbors of an lmz at a given charge, together with their relative isotope numbers.
        /// </summary>
        public class IsotopicNegiborhood
        {
            const double mass_c_delta = 1.00335; // Mass difference between C13 and C12
            /// <summary>
            /// Returns log values of the isotope peaks around a log m/z at the given charge, paired
            /// with their isotope offsets. The array has 2*(numberIsotopes - nSkip)+1 slots, with
            /// the input at the centre and offset 0. Slot centre+i holds the peak nSkip+i spacings
            /// higher and slot centre-i the peak as many spacings lower, each spacing being
            /// 1.00335/charge. Example: numberIsotopes 5, nSkip 0 and charge 10 give 11 slots, the
            /// first higher one at value + 0.100335 before the log is taken.
            /// </summary>
            public static Tuple<double[], int[]> GetIsoNeghbors(double lmz, int charge, int numberIsotopes, int nSkip)
            {
                // The exponential gives back m/z minus the proton, so the isotope offsets are
                // added to that value. The centre slot stores lmz unchanged rather than re-taking
                // a log.
                double mz = Math.Exp(lmz);
                double[] out_mz = new double[(numberIsotopes - nSkip) * 2 + 1];
                int major_iso_pos = numberIsotopes - nSkip;
                out_mz[numberIsotopes - nSkip] = lmz;
                int[] isoNums = new int[out_mz.Length];
                for (int i = 1; i <= numberIsotopes - nSkip; i++)
                {
                    // Higher peaks fill the slots to the right of the centre and lower peaks the
                    // slots to the left, so isoNums reads -n..0..n across the array in the same
                    // order as the log values.
                    out_mz[major_iso_pos + i] = Math.Log(mz + (nSkip + i) * mass_c_delta / charge);
                    out_mz[major_iso_pos - i] = Math.Log(mz - ((nSkip + i)) * mass_c_delta / charge);
                    isoNums[major_iso_pos + i] = i;
                    isoNums[major_iso_pos - i] = -i;
                }

                return new Tuple<double[], int[]>(out_mz, isoNums);
            }
        }
        /// <summary>
        /// Precomputes, for every start charge from the minimum to the maximum, the log shifts that
        /// move a value to the same mass at neighbouring charges. It then applies those shifts to
        /// isotope lists.
        /// </summary>
        public class ZneighborFinder
        {
            private int _minCharge;
            private int _maxCharge;
            private int _nZNeighbors;
            public Dictionary<int, (ZDeltas[], ZDeltas[])> ZNeighborDeltas { get => _ZNeighborDeltas; set => _ZNeighborDeltas = value; }

            /// <summary>
            /// Maps a charge z to two arrays of nZNeighbors entries each: one for charges z-1, z-2,
            /// ... and one for z+1, z+2, ..., each entry with log(z) - log(z'). The constructor
            /// fills it once.
            /// </summary>
            private Dictionary<int, (ZDeltas[], ZDeltas[])> _ZNeighborDeltas = new Dictionary<int, (ZDeltas[], ZDeltas[])>();
            public ZneighborFinder(int minCharge, int maxCharge,int nZNeighbors=10)
            {
                _minCharge = minCharge;
                _maxCharge = maxCharge;
                _nZNeighbors = nZNeighbors;
                FillZNeighborhood();
            }

            /// <summary>
            /// One isotope's log value, the start charge, and the log values that isotope would
            /// have at each allowed neighbouring charge.
            /// </summary>
            public class ZlmzArray
            {
                public ZLmz[] Zlmzs { get; set; }
                public double startlmz { get; set; }
                public int startCharge { get; set; }
            }
            /// <summary>
            /// One charge partner: its charge, its log value, the isotope offset it came from, and
            /// its charge offset from the start charge.
            /// </summary>
            public class ZLmz
            {
                public int Charge { get; set; }
                public double LMZ { get; set; }
                public int relIso { get; set; }
                public int relZ { get; set; }
            }
            /// <summary>
            /// A neighbouring charge and the log shift that maps a log value at the start charge
            /// onto it.
            /// </summary>
            public class ZDeltas
            {
                public int ZDelta { get; set; }
                public double LzDelta { get; set; }
            }

            private void FillZNeighborhood()
            {

                // Only start charges from the minimum to the maximum, inclusive, get entries.
                // GetChargeRelatedlmz treats any other start charge as having no partners.
                for (int z = _minCharge; z < _maxCharge + 1; z++)
                {
                    ZDeltas[] deltaLum = new ZDeltas[_nZNeighbors];
                    ZDeltas[] deltaLdm = new ZDeltas[_nZNeighbors];
                    double lz = Math.Log(z);
                    for (int i = 1; i <= _nZNeighbors; i++)
                    {
                        // Adding log(z) - log(z') to log(m/z minus proton) gives log((m/z minus
                        // proton) * z / z'), the same product at charge z'. Example: z = 10 and i
                        // = 1 give charge 9 with shift log(10/9) ≈ 0.1054 and charge 11 with shift
                        // log(10/11) ≈ -0.0953. When z - i is 0 or less, the log is negative
                        // infinity or NaN; those entries are stored anyway and skipped later by
                        // the positive-charge test.
                        deltaLum[i - 1] = (new ZDeltas { ZDelta = (z - i), LzDelta = lz - Math.Log(z - i) });
                        deltaLdm[i - 1] = (new ZDeltas { ZDelta = (z + i), LzDelta = lz - Math.Log(z + i) });
                    }
                    _ZNeighborDeltas.Add(z, (deltaLum, deltaLdm));
                }

            }
            /// <summary>
            /// This figures out what the lmz would need to be for the associated charge state.
            /// </summary>
            /// <param name="lmzs"></param>
            /// <param name="z"></param>
            /// <returns></returns>
            public ZlmzArray[] GetChargeRelatedlmz(Tuple<double[], int[]> lmzs, int z, int numberZNeighbors)
            {
                // A start charge with no precomputed shifts gets no charge partners at all.
                // GetNeighborKeys then keeps only the isotope keys.
                if (!_ZNeighborDeltas.ContainsKey(z))
                {
                    return new ZlmzArray[0];
                }
                List<ZDeltas> deltaList = new List<ZDeltas>();
                var (deltaLum, deltaLdm) = _ZNeighborDeltas[z];
                // Lower and higher partners are interleaved (z-1, z+1, z-2, z+2, ...).
                // numberZNeighbors must not exceed the count given to the constructor, or the
                // arrays are read past their end. Assign passes the same NumChargeNeighbors value
                // to both.
                for (int i = 0; i < numberZNeighbors; i++)
                {
                    deltaList.Add(deltaLum[i]);
                    deltaList.Add(deltaLdm[i]);
                }
                ZlmzArray[] outarray = new ZlmzArray[lmzs.Item1.Length];
                for (int lmzIndex = 0; lmzIndex < lmzs.Item1.Length; lmzIndex++)
                {
                    List<ZLmz> zLmzs = new List<ZLmz>();
                    foreach (ZDeltas zDelta in deltaList)
                    {
                        // Partner charges must lie between 1 and the maximum charge. The minimum
                        // charge only limits start charges, so partners below it are still
                        // produced. Example: start charge 4 with 2 neighbours gives 3, 5, 2 and 6.
                        if (zDelta.ZDelta > 0 && zDelta.ZDelta <= _maxCharge)
                        {
                            zLmzs.Add(new ZLmz
                            {
                                Charge = zDelta.ZDelta,
                                LMZ = lmzs.Item1[lmzIndex] + zDelta.LzDelta,
                                relIso = lmzs.Item2[lmzIndex],
                                relZ = zDelta.ZDelta - z
                            });
                        }
                    }
                    // One entry per isotope, in the same order as the isotope arrays. Each entry
                    // records where that isotope would sit at every allowed partner charge.
                    outarray[lmzIndex] = new ZlmzArray { startlmz = lmzs.Item1[lmzIndex], Zlmzs = zLmzs.ToArray(), startCharge = z };
                }
                
                return outarray;
            }
        }
        /// <summary>
        /// Maps log values to integer bins of fixed width in log space, which is close to a fixed
        /// relative (ppm) width in m/z.
        /// </summary>
        public class LmzIndexer
        {
            private double _logMzMin;
            private double _ppm;
            public LmzIndexer(double logMzMin, double ppm = 5)
            {
                _logMzMin = logMzMin; //we can't index nums less than 0
                // Stored as a fraction, so the default 1.5 ppm becomes 1.5e-6.
                _ppm = ppm * 1e-6;
            }
            public int GetIndex(double lmz)
            {
                // Example: at 1.5 ppm, a log value 0.0003 above the minimum gives 0.0003 / 1.5e-6
                // = 200. Rounding puts every value within half a bin of a bin centre into that
                // bin.
                return (int)Math.Round((lmz - _logMzMin) / _ppm);
                //you'll start getting negatives if its less than the smallest mz. This is to be expected.
            }
            public double GetLmzFromIndex(int anIndex)
            {
                // Returns the bin centre. GetIndex of that centre rounds back to the same index.
                return anIndex * _ppm + _logMzMin;
            }
        }

        /// <summary>
        /// A veritable slop pile of a class. Contains many, but not all, processes to determine a charge state.
        /// </summary>
        public class SlopeLmzGrid
        {
            /// <summary>
            /// Grid state for one Assign call. _lmzIons is the raw input. The indexer, neighbour
            /// finder and charge finder come from Assign, and _processedCips is set by CreateGrid.
            /// </summary>
            private ISingleIon[] _lmzIons;
            private IndexedLmzSingleIon[] _processedCips;
            private LmzIndexer _lMzIndexer;
            private ZneighborFinder _zneighborFinder;
            private PingChargeFinder _ChargeFinder;
            private Parameters _parameters;
            private ThresholdAggregator _aggregator;
            /// <summary>
            /// Reading a missing key of this DefaultDictionary adds an empty Counter. CreateGrid
            /// relies on that when it adds the first ion of a bin.
            /// </summary>
            private DefaultDictionary<Tuple<int, int>, Counter> _OCC; //[lmz_index, z_index] < charges : votes >
            /// <summary>
            /// Number of ions per bin, keyed like _OCC. It keeps entries for bins removed later,
            /// and every poll multiplies a bin's votes by this count, so bins with more ions carry
            /// more weight.
            /// </summary>
            Dictionary<Tuple<int, int>, int> _VoteMultiplier;
            /// <summary>
            /// The live bin keys. After CreateGrid this is a HashSet; the region filter in
            /// GetNeighborKeys tests membership against it, and RemoveOutlierKeys removes from it
            /// and from _OCC together.
            /// </summary>
            ICollection<Tuple<int,int>> _OCCKeys;
            double[,] _Vote2DMatrix; //matrix of weights for the vote matrix.
            private ParallelOptions _po;
            public SlopeLmzGrid(ISingleIon[] inputIons, LmzIndexer lMzIndexer, ZneighborFinder zneighborFinder, PingChargeFinder ChargeFinder, Parameters parameters, ThresholdAggregator aggregator, ParallelOptions po)
            {
                _lmzIons = inputIons;
                _lMzIndexer = lMzIndexer;
                _zneighborFinder = zneighborFinder;
                _ChargeFinder = ChargeFinder;
                _parameters = parameters;
                _aggregator = aggregator;
                _OCC = new DefaultDictionary<Tuple<int, int>, Counter>();
                _po = po;
            }
            /// <summary>
            /// Puts ions in their initial status of voting for their initial Charge, while also recording the 'multiplier'; the number of ions in the bucket.
            /// </summary>
            public void CreateGrid(bool normalize = true)
            {
                // With the default widths, the matrix's first axis uses weights from a normal with
                // standard deviation 2 (nonzero up to index 8) and the second axis weights from
                // one with deviation 10 (nonzero up to index 40).
                _Vote2DMatrix = VoteWeights.Create2dWeights();
                int minimumInitialCharge = _parameters.GetParameter<int>(Parameters.MinimumInitialCharge);
                var ProcessedCips = new ConcurrentBag<IndexedLmzSingleIon>();
                // Ions are processed in parallel into a concurrent bag. Null inputs are skipped
                // without being counted. Ions with no candidate charge, or a best charge below
                // MinimumInitialCharge, are counted as FailedMinimumCharge and left out of the
                // whole result.
                Parallel.ForEach(_lmzIons, _po,
                    cip => 
                    {
                        if (cip != null)
                        {
                            var lmzSingleIon = _ChargeFinder.ProcessCIP(cip, _lMzIndexer);
                            if (lmzSingleIon != null && lmzSingleIon.Charge >= minimumInitialCharge)
                            {
                                ProcessedCips.Add(lmzSingleIon);
                            }
                            else
                            {
                                _aggregator?.Increment(ThresholdEvent.FailedMinimumCharge, 1);
                            }
                        }
                    }
                );
                // Counting and summing run sequentially after the parallel step, because
                // Dictionary and DefaultDictionary are not built for concurrent writers.
                Dictionary<Tuple<int, int>, int> Multiplier = new Dictionary<Tuple<int, int>, int>();
                foreach (var cip in ProcessedCips) // it would be faster to do this in the FillZNeighborhood function
                {
                    Tuple<int, int> lmzIndexKey = new Tuple<int, int>(cip.LMzIndex, cip.ZIndex);
                    if (Multiplier.ContainsKey(lmzIndexKey))
                    {
                        Multiplier[lmzIndexKey]++;
                    }
                    else
                    {
                        Multiplier.Add(lmzIndexKey, 1);
                    }
                    // Each ion adds 1 to every charge in its candidate range. Example: two ions in
                    // one bin with candidates 5-6 and 6-8 give a counter from charge 5 of [1, 2,
                    // 1, 1]. For a bin's first ion the getter returns a fresh empty Counter, and
                    // the + operator then returns the ion's own Counter.
                    _OCC[lmzIndexKey] += new Counter(cip);
                }
                 // _processedCips keeps every ion that passed the charge finder, including those
                 // whose bins are removed next. AddChargesToCips later gives those ions charge 0.
                 _processedCips = ProcessedCips.ToArray();
                int minIonsInBin = _parameters.GetParameter<int>(Parameters.MinIonsInBin);
                _OCCKeys = _OCC.Keys.ToList();
                foreach (var ocKey in _OCCKeys)
                {
                    // Bins with fewer ions than MinIonsInBin (default 2, which removes single-ion
                    // bins) leave the vote. The aggregator counts the ions lost, not the bins.
                    // Looping over a copied key list lets _OCC change inside the loop.
                    if (Multiplier[ocKey] < minIonsInBin)
                    {
                        _OCC.Remove(ocKey);

                        _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, Multiplier[ocKey]);
                    }
                }

                // Normalizing turns each counter into truncated percentages. [1, 2, 1, 1] becomes
                // [20, 40, 20, 20], and [3, 3, 2] becomes 37.5, 37.5 and 25, truncated to [37, 37,
                // 25].
                if (normalize)
                {
                    foreach (var chargeVote in _OCC)
                    {
                        chargeVote.Value.NormalizeCounter();
                    }
                }
                // From here on _OCCKeys holds exactly the keys of _OCC.
                _OCCKeys = new HashSet<Tuple<int, int>>(_OCC.Keys);
                _VoteMultiplier = Multiplier;

            }

            /// <summary>
            /// Sets the CS and Lmzs for cip objects in each bucket.
            /// </summary>
            /// <returns></returns>
            public IndexedLmzSingleIon[] AddChargesToCips()
            {
                // Each ion takes the winner of the bin it was placed in. Ions of removed bins get
                // charge 0 and score 0. The ions are changed in place, and the same array is
                // returned.
                var winnerStats = GetWinnerStats();
                foreach (var cip in _processedCips)
                {
                    var thisKey = new Tuple<int, int>(cip.LMzIndex, cip.ZIndex);
                    if (winnerStats.ContainsKey(thisKey))
                    {
                        var (chargeState, score) = winnerStats[thisKey];
                        cip.Charge = chargeState;
                        cip.ChargeScore = score;
                    }
                    else
                    {
                        cip.Charge = 0;
                        cip.ChargeScore = 0;
                    }
                }

                return _processedCips;
            }

            /// <summary>
            /// More boring wrappers for the real work function. Doesn't actually do work.
            /// </summary>
            /// <param name="parameters"></param>
            /// <param name="token"></param>
            /// <param name="progress"></param>
            /// <param name="progressShift"></param>
            /// <param name="progressMultiplier"></param>
            public void UpdateCounterByVote(Parameters parameters, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier)
            {
                // The two smears are packed as (isotope width, charge width), the order
                // GetNeighborKeys unpacks them in.
                int nZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
                int nIsoNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
                var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(Parameters.IWidth), parameters.GetParameter<int>(Parameters.ZWidth));
                int N = parameters.GetParameter<int>(Parameters.NTopChargeStates);
                // The poll reads the current counters and builds new ones in a separate
                // dictionary, so every bin votes from the same previous-round state.
                var Poll = RunUnifiedPoll(nZNeighbors, nIsoNeighbors, keySmear, token, progress, progressShift, progressMultiplier);
                // On cancellation the previous round's counters stay as they are. A broken poll
                // may lack bins, and ReplaceCounter needs a value for every live key.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                ReplaceCounter(Poll);
                // Trimming before normalizing makes the kept charges add up to about 100 again. An
                // N of 0 or less keeps every charge.
                if (N>0)
                {
                    TrimCounters(N);
                }
                NormalizeCounters();
            }

            /// <summary>
            /// A function to return the charge state and score of all the key cells in _OCC.
            /// </summary>
            /// <returns></returns>
            public Dictionary<Tuple<int, int>, KeyValuePair<int, double>> GetWinnerStats()
            {
                // For each bin, the winner is the charge with the most votes. Ties go to the lower
                // charge, because the sort keeps the original order of equal values. The score is
                // the winner's share of all the bin's votes. Example: votes [10, 60, 30] from
                // charge 8 give charge 9 with score 60 / 100 = 0.6.
                Dictionary<Tuple<int, int>, KeyValuePair<int, double>> ChargeState = new Dictionary<Tuple<int, int>, KeyValuePair<int, double>>();
                foreach(var idxvt in _OCC)
                {
                    var topv = idxvt.Value.TopN(1);
                    int topArrayStartCharge = topv.ArrayStartCharge;
                    double dczs = topv.ChargeStateArray[0]; //get the score for this charge (the maximum score)
                    double sum = idxvt.Value.ChargeStateArray.Sum();
                    // A bin whose votes all add to 0 gets 0 / 0 = NaN, which fails the >= test in
                    // FilterIons.
                    double score = dczs / sum;
                    ChargeState[idxvt.Key] = new KeyValuePair<int, double>(topArrayStartCharge, score);
                }
                return ChargeState;
            }

            /// <summary>
            /// Run through all positive votes.
            /// </summary>
            /// <param name="nZNeighbors"></param>
            /// <param name="nIsoNeighbors"></param>
            /// <param name="keySmear"></param>
            /// <param name="token"></param>
            /// <param name="progress"></param>
            /// <param name="progressShift"></param>
            /// <param name="progressMultiplier"></param>
            /// <returns></returns>
            public IDictionary<Tuple<int, int>, Counter> RunUnifiedPoll(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier)
            {
                // Pushes votes outward. For each charge it holds, every live bin casts its vote
                // times its ion count into each live bin where an isotope or charge partner at
                // that charge would fall, recorded at the partner's charge. Results go into a new
                // concurrent dictionary, so the counters being read do not change during the poll.
                ConcurrentDictionary<Tuple<int, int>, Counter> Poll = new ConcurrentDictionary<Tuple<int, int>, Counter>();
                int count = 0;
                // When false, weights are looked up as [|RelIso|, |RelZ|], which puts isotope
                // offsets on the deviation-2 axis and charge offsets on the deviation-10 axis.
                // True swaps the two lookups.
                bool WeightFix = _parameters.GetParameter<bool>(Parameters.ExperimentalVoteWeights);

                Parallel.ForEach(_OCC, _po, (cell, state) =>
                {
                    // _VoteMultiplier is keyed like _OCC and never loses entries, so each live bin
                    // has an ion count.
                    int voteMultiplier = _VoteMultiplier[cell.Key];
                    Interlocked.Increment(ref count);
                    // Every 1000th bin checks for cancellation and reports progress. Break stops
                    // the loop from starting further bins, and the caller then discards this poll.
                    // Example: the 3000th of 6000 bins in round 2 of 5 reports 0.4 + 0.2 * 3000 /
                    // 6000 = 0.5.
                    if (count % 1000 == 0)
                    {
                        if (token.IsCancellationRequested)
                        {
                            state.Break();
                        }
                        progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                    }
                    int startCharge = cell.Value.ArrayStartCharge;

                    var chargeState = cell.Value.ChargeStateArray;


                    for (int i = 0; i < chargeState.Length; i++)
                    {
                        var z = startCharge + i;
                        // Example: a bin of 3 ions whose counter is [25, 75] from charge 10 casts
                        // 75 * 3 = 225 for charge 11, before weighting.
                        var votevalue = chargeState[i] * voteMultiplier;
                        // The region depends on the charge being voted for, because both the
                        // isotope spacing and the charge partners change with it.
                        var voteRegion = GetNeighborKeys(cell.Key, z, nZNeighbors, nIsoNeighbors, keySmear);
                        foreach (var zNeighbor in voteRegion)
                        {
                            // Iz is the charge the neighbour should hold if this bin's charge z is
                            // right, so the vote lands at charge Iz in the neighbour's counter.
                            var Iz = zNeighbor.Key;
                            foreach (var neighubor in zNeighbor.Value)
                            {
                                Counter toadd;
                                if (WeightFix) //experimental WeightFix
                                {
                                    toadd = new Counter(votevalue * _Vote2DMatrix[Math.Abs(neighubor.RelZ), Math.Abs(neighubor.RelIso)], Iz);
                                }
                                else
                                {
                                    // Example with the default lookup: a neighbour one isotope
                                    // away at the same charge gets weight [1, 0], about 0.791 * 1.
                                    // The experimental lookup gives [0, 1], about 1 * 0.990.
                                    toadd = new Counter(votevalue * _Vote2DMatrix[Math.Abs(neighubor.RelIso), Math.Abs(neighubor.RelZ)], Iz);
                                }

                                // Votes from all bins for one target add up through the Counter +
                                // operator, which widens the charge range as needed. Each live
                                // bin's own key lies in its region with offsets 0 and weight 1, so
                                // every live bin receives at least its own vote.
                                Poll.AddOrUpdate(neighubor.Key, toadd, (k, currentCounter) => currentCounter + toadd);
                            }
                        }
                    }
                });
                return Poll;
            }


            /// <summary>
            /// Run through normal votes,. but from all neighbors.
            /// </summary>
            /// <param name="nZNeighbors"></param>
            /// <param name="nIsoNeighbors"></param>
            /// <param name="keySmear"></param>
            /// <param name="token"></param>
            /// <param name="progress"></param>
            /// <param name="progressShift"></param>
            /// <param name="progressMultiplier"></param>
            /// <returns></returns>
            public IDictionary<Tuple<int, int>, Counter> RunReverseUnifiedPoll(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier)
            {
                // Pulls votes instead of pushing them. For each charge z of a bin, it multiplies
                // each region neighbour's current vote at the expected charge Iz by this bin's own
                // vote, its ion count and the distance weight, and adds these into this bin's own
                // counter at charge z. Reads of _OCC here only hit live keys, because the region
                // is filtered to _OCCKeys.
                ConcurrentDictionary<Tuple<int, int>, Counter> Poll = new ConcurrentDictionary<Tuple<int, int>, Counter>();
                int count = 0;
                bool WeightFix = _parameters.GetParameter<bool>(Parameters.ExperimentalVoteWeights);

                Parallel.ForEach(_OCC, _po, (cell, state) =>
                {
                    int voteMultiplier = _VoteMultiplier[cell.Key];
                    Interlocked.Increment(ref count);
                    if (count % 1000 == 0)
                    {
                        if (token.IsCancellationRequested)
                        {
                            state.Break();
                        }
                        progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                    }
                    int startCharge = cell.Value.ArrayStartCharge;
                    var chargeState = cell.Value.ChargeStateArray;
                    for (int i = 0; i < chargeState.Length; i++)
                    {
                        double votevalue = 0;
                        var z = startCharge + i;
                        var vCsA = chargeState[i];
                        var votevalueuntouched = vCsA * voteMultiplier;
                        var voteRegion = GetNeighborKeys(cell.Key, z, nZNeighbors, nIsoNeighbors, keySmear);
                        foreach (var zNeighbor in voteRegion)
                        {
                            var Iz = zNeighbor.Key;
                            foreach (var neighbor in zNeighbor.Value)
                            {
                                int relIso = neighbor.RelIso;
                                int relZ = neighbor.RelZ;
                                if (WeightFix)
                                {
                                    votevalue += _OCC[neighbor.Key].GetValue(Iz) * votevalueuntouched * _Vote2DMatrix[Math.Abs(neighbor.RelZ), Math.Abs(neighbor.RelIso)];
                                }
                                else
                                {
                                    votevalue += _OCC[neighbor.Key].GetValue(Iz) * votevalueuntouched * _Vote2DMatrix[Math.Abs(neighbor.RelIso), Math.Abs(neighbor.RelZ)];
                                }
                            }
                            Counter toadd = new Counter(votevalue, z);
                            Poll.AddOrUpdate(cell.Key, toadd, (k, currentCounter) => currentCounter + toadd);
                        }
                    }
                });
                return Poll;
            }
            /// <summary>
            /// Scores how a bin's support splits by parity, and only for bins whose winning charge
            /// is even. Each neighbour's vote at its expected charge, times its ion count and
            /// weight, goes to the even total when both its isotope and charge offsets are even,
            /// and to the odd total otherwise. The stored value is the even share, even / (even +
            /// odd), at the bin's winning charge, one value per scored bin.
            /// </summary>
            public IDictionary<Tuple<int, int>, Counter> RunAlternatingVotes(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier)
            {
                ConcurrentDictionary<Tuple<int, int>, Counter> EvenPoll = new ConcurrentDictionary<Tuple<int, int>, Counter>();
                int count = 0;
                bool WeightFix = _parameters.GetParameter<bool>(Parameters.ExperimentalVoteWeights);

                Parallel.ForEach(_OCC, _po, (cell, state) =>
                {
                    int voteMultiplier = _VoteMultiplier[cell.Key];
                    Interlocked.Increment(ref count);
                    if (count % 1000 == 0)
                    {
                        if (token.IsCancellationRequested)
                        {
                            state.Break();
                        }
                        progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                    }
                    var topv = cell.Value.TopN(1);
                    var votevalueuntouched = 0d;
                    int startCharge = topv.ArrayStartCharge;
                    var dczs = topv.ChargeStateArray[0]; //get the score for this charge (the maximum score)
                    if ((startCharge) % 2 == 0)
                    {
                        // The bin's own unsmeared entry has offsets 0 and weight [0, 0] = 1. Its
                        // contribution, score times ion count, exactly cancels this starting
                        // value.
                        var OEWvotevalue = -1 * dczs * voteMultiplier; //Subtract voted since the vote runs through all neighboring cells ironically
                        double OOWvotevalue = 0;
                        var voteRegion = GetNeighborKeys(cell.Key, startCharge, nZNeighbors, nIsoNeighbors, keySmear);
                        foreach (var zNeighbor in voteRegion)
                        {
                            var Iz = zNeighbor.Key;
                            foreach (var neighbor in zNeighbor.Value)
                            {
                                int relIso = neighbor.RelIso;
                                int relZ = neighbor.RelZ;

                                if (WeightFix)
                                {
                                    votevalueuntouched = _OCC[neighbor.Key].GetValue(Iz) * _VoteMultiplier[neighbor.Key] * _Vote2DMatrix[Math.Abs(neighbor.RelZ), Math.Abs(neighbor.RelIso)];
                                }
                                else
                                {
                                    votevalueuntouched = _OCC[neighbor.Key].GetValue(Iz) * _VoteMultiplier[neighbor.Key] * _Vote2DMatrix[Math.Abs(neighbor.RelIso), Math.Abs(neighbor.RelZ)];
                                }
                                // A negative odd offset leaves remainder -1, which still counts as
                                // odd. Example: RelIso 2 with RelZ 0 counts as even, and RelIso 1
                                // with RelZ 2 counts as odd.
                                if (relIso % 2 != 0 || relZ % 2 != 0)
                                {
                                    OOWvotevalue += votevalueuntouched;
                                } else
                                {
                                    OEWvotevalue += votevalueuntouched;
                                }
                            }
                        }
                        var sumall = OEWvotevalue + OOWvotevalue;
                        // A zero total is skipped to avoid dividing by zero. Such bins get no
                        // score, so RemoveOutlierKeys never removes them.
                        if (sumall != 0)
                        {
                            // you would think you could unroll the above to supress the zero count requirement, but it vanishes due to the vote weights
                            Counter toadd = new Counter(OEWvotevalue / (OEWvotevalue + OOWvotevalue), startCharge);
                            EvenPoll.AddOrUpdate(cell.Key, toadd, (k, currentCounter) => currentCounter + toadd);
                        }
                    }
                });
                return EvenPoll;
            }
            /// <summary>
            /// Drops bins whose even share lies more than alpha standard deviations from the mean
            /// over all scored bins. Bins with an odd winning charge, or with no score, are never
            /// dropped here.
            /// </summary>
            public void RemoveOutlierKeys(IDictionary<Tuple<int, int>, Counter> EvenPoll, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier, double alpha = 2.326)
            {
                //so, we need to remove the outlier bins, insofar as our charge assignment goes that is. It's an actual clown college, but I need to throw away the charge bins that have 2 ions (because of the way they vote).
                //This wont get them all, but it will remove the most egregious offenders.
                List<double> topZisNormalValues = new List<double>(EvenPoll.Count);
                foreach (var evenpair in EvenPoll)
                {
                    topZisNormalValues.Add(evenpair.Value.ChargeStateArray[0]);
                }
                var (mean, stddev) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(topZisNormalValues);
                // Example: a mean of 0.6 and a deviation of 0.1 keep shares from about 0.367 to
                // 0.833, so a bin at 0.9 is removed.
                double min = stddev * -alpha + mean;
                double max = stddev * alpha + mean;

                foreach (var evenpair in EvenPoll)
                {
                    var z = evenpair.Value.ChargeStateArray[0];
                    // Removed keys leave both _OCC and _OCCKeys, so GetWinnerStats skips them and
                    // their ions end with charge 0. _VoteMultiplier still holds their ion count
                    // for the aggregator.
                    if (z > max || z < min)
                    {
                        var key = evenpair.Key;
                        _OCC.Remove(key);
                        _OCCKeys.Remove(key);
                        _aggregator?.Increment(ThresholdEvent.RemovedAsPossibleDoubleIon, _VoteMultiplier[key]);
                    }
                }
            }
            /// <summary>
            /// Normalizes the vote counters in the class.
            /// </summary>
            public void NormalizeCounters()
            {
                // Walks _OCCKeys and rescales each live counter in place to truncated percentages.
                foreach (var key in _OCCKeys)
                {
                    _OCC[key].NormalizeCounter();
                }
            }

            /// <summary>
            /// Keeps the top N charge states in a given bin, and removes N=n smaller states.
            /// </summary>
            /// <param name="trimN"></param>
            public void TrimCounters(int trimN = 3)
            {
                // Each live counter is replaced by a new Counter from TopN. It keeps the chosen
                // charges in place and fills any gaps between them with 0.
                foreach (var key in _OCCKeys)
                {
                    var top = _OCC[key].TopN(trimN);
                    _OCC[key] = top;
                }
            }

            /// <summary>
            /// Replaces the charge poll by running the algorithm again. You may not want to run this function if you don't have all the poll results.
            /// </summary>
            /// <param name="newPoll"></param>
            /// <param name="keepKey"></param>
            /// <exception cref="Exception"></exception>
            public void ReplaceCounter(IDictionary<Tuple<int, int>, Counter> newPoll, bool keepKey = true)
            {
                // newPoll must hold every live key, or its indexer throws. Only live keys are
                // copied, and any other key in newPoll is ignored.
                if (keepKey)
                {
                    foreach (var key in _OCCKeys)
                    {
                        _OCC[key] = newPoll[key];
                    }
                }
                else
                {
                    throw new Exception("Must keep the key.");
                }
            }
            /// <summary>
            /// Removes keys from _OCC that are outliers based on how they vote.
            /// </summary>
            /// <param name="parameters"></param>
            /// <param name="token"></param>
            /// <param name="progress"></param>
            /// <param name="progressShift"></param>
            /// <param name="progressMultiplier"></param>
            public void FilterByAlternatingVoteOutliers(Parameters parameters, CancellationToken token, IProgress<double> progress, double progressShift, double progressMultiplier)
            {
                int nZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
                int nIsoNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
                var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(Parameters.IWidth), parameters.GetParameter<int>(Parameters.ZWidth));
                int N = parameters.GetParameter<int>(Parameters.NTopChargeStates);

                // The alternating poll reads the counters left by the last ordinary round, after
                // trimming and normalizing. Its result only picks bins to remove; no counter is
                // replaced.
                var EvenPoll = RunAlternatingVotes(nZNeighbors, nIsoNeighbors, keySmear, token, progress, progressShift, progressMultiplier);

                RemoveOutlierKeys(EvenPoll, token, progress, progressShift, progressMultiplier);
            }

            /// <summary>
            /// Uses the underlying Isotope and Charge neighbor finders to get the neighbors in the 2D matrix. Will return dictionaries of keys for
            /// voting, where the keys are all the possible lower charge that you could get from the isotopic offset (because this type of algorithm
            /// is symmetric about the major isotope), and then each key contains a list of ZneighborKeys that correspond to (i,z) pairs and the RelIso and RelZ for that cell (so
            /// you can add weights from the vote matrix that correspond to the relative distance the vote is from the central smear.
            /// </summary>
            /// <param name="startKey"></param>
            /// <param name="startCharge"></param>
            /// <param name="nZNeighbors"></param>
            /// <param name="nIsoNeighbors"></param>
            /// <param name="keySmear"></param>
            /// <param name="filtered"></param>
            /// <returns></returns>
            public DefaultDictionary<int, List<NeighborKey>> GetNeighborKeys(Tuple<int, int> startKey, int startCharge, int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear, bool filtered = true)
            {
                //this does the key smear as well as the Z smear. Starting key is the position that the current cell is determining a CS for. Starting charge is the charge you want to assume.
                var (Iskey, Zskey) = startKey;
                // startKey is (lmz index, charge index), and the smear is (isotope width, charge
                // width). startCharge can differ from the key's charge index when a bin votes for
                // a charge other than its winner.
                var (isosmear, zsmear) = keySmear;

                // Isotopes are built from the bin centre, not from any ion's exact value, so every
                // bin with the same index gets the same region. nSkip is 0, so offsets run from
                // -nIsoNeighbors to +nIsoNeighbors.
                var lmzs = IsotopicNegiborhood.GetIsoNeghbors(_lMzIndexer.GetLmzFromIndex(Iskey), startCharge, nIsoNeighbors, 0); //0 skips 
                var ZlmzArrays = _zneighborFinder.GetChargeRelatedlmz(lmzs, startCharge, nZNeighbors);
                var toret = new DefaultDictionary<int, List<NeighborKey>>();

                // Isotope keys keep the bin's own charge index with RelZ 0 and are filed under
                // startCharge, because the same species at another isotope peak has the same
                // charge.
                var zkeyiskey = new List<NeighborKey>();
                    for (int i = 0; i < lmzs.Item1.Length; i++)
                {
                    zkeyiskey.Add(new NeighborKey
                    {
                        Key = new Tuple<int, int>(_lMzIndexer.GetIndex(lmzs.Item1[i]), Zskey),
                        RelIso = lmzs.Item2[i],
                        RelZ = 0,
                    });
                }
                toret[startCharge] = zkeyiskey;

                foreach(var zLmzArray in ZlmzArrays)
                {
                    foreach (var ZLMZ in zLmzArray.Zlmzs)
                    {
                        var z_charge = ZLMZ.Charge;
                        var relZ = z_charge - startCharge; //needed for the shift.
                        // The charge index moves by the same offset as the charge. A partner at
                        // startCharge + 2 is therefore looked up at Zskey + 2, even when Zskey
                        // differs from startCharge.
                        var endZkey = Zskey + relZ;
                        var newIskey = _lMzIndexer.GetIndex(ZLMZ.LMZ);
                        // Higher charges shift to lower log values and can fall below the smallest
                        // ion's bin. No live key has a negative index.
                        if (newIskey < 0) { 
                            continue; 
                        }//throw away an lmz indexed to -1
                        toret[z_charge].Add(
                            new NeighborKey
                            {
                                Key = new Tuple<int, int>(newIskey, endZkey),
                                RelIso = ZLMZ.relIso,
                                RelZ = ZLMZ.relZ
                            });
                    }
                }

                // Each smear copies only the entries that existed before it (count is taken
                // first), moved by ±i along one axis. Example: 11 isotope keys plus 4 partner
                // charges of 11 keys each give up to 55 entries; a charge smear of 1 makes 165,
                // and an isotope smear of 1 then makes up to 495, before the filter. Duplicate
                // keys can arise, and each copy casts its own vote.
                if (zsmear > 0)
                {
                    foreach(var zpair in toret)
                    {
                        var count = zpair.Value.Count;
                        for (int i = 1; i <= zsmear; i++)
                        {
                            for (int j =0; j<count; j++)
                            {
                                var neighborKey = zpair.Value[j]; 
                                zpair.Value.Add(
                                new NeighborKey
                                {
                                    Key = new Tuple<int, int>(neighborKey.Key.Item1, neighborKey.Key.Item2 + i),
                                    RelIso = neighborKey.RelIso,
                                    RelZ = neighborKey.RelZ
                                });
                                zpair.Value.Add(
                                new NeighborKey
                                {
                                    Key = new Tuple<int, int>(neighborKey.Key.Item1, neighborKey.Key.Item2 - i),
                                    RelIso = neighborKey.RelIso,
                                    RelZ = neighborKey.RelZ
                                });
                            }
                        }
                    }
                }

                if (isosmear > 0)
                {
                    foreach (var zpair in toret)
                    {
                        var count = zpair.Value.Count;
                        for (int i = 1; i <= isosmear; i++)
                        {
                            for (int j = 0; j < count; j++)
                            {
                                var neighborKey = zpair.Value[j];
                                zpair.Value.Add(
                                new NeighborKey
                                {
                                    Key = new Tuple<int, int>(neighborKey.Key.Item1 + i, neighborKey.Key.Item2),
                                    RelIso = neighborKey.RelIso,
                                    RelZ = neighborKey.RelZ
                                });
                                // The lower isotope copy is added only when its index stays at 0
                                // or above. Charge copies get no such check, but charge indices
                                // below every live bin find no match in the filter.
                                if (neighborKey.Key.Item1 >= i)
                                {
                                    zpair.Value.Add(
                                        new NeighborKey
                                        {
                                            Key = new Tuple<int, int>(neighborKey.Key.Item1 - i, neighborKey.Key.Item2),
                                            RelIso = neighborKey.RelIso,
                                            RelZ = neighborKey.RelZ
                                        });
                                }
                            }
                        }
                    }
                }
                //Keep only the keys that are in the bincount
                if (filtered)
                {
                    // Filtering to live keys keeps later reads of _OCC from adding new bins
                    // through the DefaultDictionary getter. With filtered false, the region may
                    // hold keys that are not bins.
                    foreach (var pair in toret)
                    {
                        pair.Value.RemoveAll(x => !_OCCKeys.Contains(x.Key));
                    }
                }
                return toret;
            }



        }
        /// <summary>
        /// Builds the distance weights used by the polls: a one-dimensional table per axis, then
        /// their outer product.
        /// </summary>
        public class VoteWeights
        {
            /// <summary>
            /// Returns 100 slots, with weights at indices 0 to std*truncate and 0 beyond, so
            /// std*truncate must stay below 100. With reflect true, slot i is (d(i) + d(i+1)) /
            /// (d(0) + d(1)) for the normal density d, so slot 0 is exactly 1. Example for std 2:
            /// slot 1 is (0.1760 + 0.1210) / (0.1995 + 0.1760) ≈ 0.791.
            /// </summary>
            public static double[] get1dWeights(int std, int truncate = 4, bool reflect = true)
            {
                Normal normalGood = new Normal(0, std);
                var toret = new double[100];
                if (reflect == true)
                {
                    var 
                        sum = normalGood.Density(0) + normalGood.Density(1);
                    for (int i = 0; i < std * truncate + 1; i++)
                    {
                        if (i == std*truncate) //go to half
                        {
                            toret[i] = normalGood.Density(i) / sum;
                        }
                        else
                        {
                            toret[i] = (normalGood.Density(i) + normalGood.Density(i+1))/ sum;
                        }
                    }
                    return toret;
                }
                //Now normalize;
                double norm = normalGood.Density(0.0);
                // Without reflection, each density is divided by the peak, so slot 0 is 1 and slot
                // i is exp(-i*i / (2*std*std)).
                for (int i = 0; i < std * truncate + 1; i++)
                {
                    toret[i] = normalGood.Density(i) / norm;
                }

                return toret;
            }
            /// <summary>
            /// Entry [i, j] is slot i of the wtStdZ table times slot j of the wtStdIso table, so
            /// [0, 0] is 1. With the defaults, entries past row 8 or column 40 are 0. An offset of
            /// 100 or more would index outside the matrix.
            /// </summary>
            public static double[,] Create2dWeights(int wtStdZ = 2, int wtStdIso = 10)
            {
                var wtZ = get1dWeights(wtStdZ); //vertical
                var wtIso = get1dWeights(wtStdIso); //horizontal 
                double[,] toret = new double[100, 100]; //never for any but the smallest of systems

                //actual math for matrix
                for (int i = 0; i < wtZ.Length; i++)
                {
                    for (int j = 0; j < wtZ.Length; j++)
                    {
                        toret[i, j] =  wtZ[i] * wtIso[j];

                    }
                }
                return toret;
            }
        }
        /// <summary>
        /// A dense vote tally over consecutive charges: ChargeStateArray[k] holds the votes for
        /// charge ArrayStartCharge + k. A Counter with a null array is the empty tally, which the +
        /// operator treats as zero.
        /// </summary>
        public class Counter
        {
            public double[] ChargeStateArray;
            public int ArrayStartCharge { get; set; }

            public Counter()
            {

            }
            public Counter(double Value, int Z)
            {
                this.ChargeStateArray = new double[] { Value };
                ArrayStartCharge = Z;
            }
            public Counter(double[] chargeStateArray, int arrayStartCharge)
            {
                ChargeStateArray = chargeStateArray;
                ArrayStartCharge = arrayStartCharge;
            }
            /// <summary>
            /// One vote of 1 for each candidate charge, laid out as consecutive charges from the
            /// first candidate. Example: ChargeRange [6, 7, 8] gives [1, 1, 1] from charge 6.
            /// </summary>
            public Counter(IndexedLmzSingleIon singleIon)
            {
                ChargeStateArray = Enumerable.Repeat(1.0, singleIon.ChargeRange.Length).ToArray();
                ArrayStartCharge = singleIon.ChargeRange[0];
            }
            /// <summary>
            /// Sums one single-ion Counter per ion, starting from the empty tally. An empty array
            /// leaves this Counter with a null array and start charge 0.
            /// </summary>
            public Counter(IndexedLmzSingleIon[] singleIons)
            {
                Counter toret = new Counter();
                foreach (var singleIon in singleIons)
                {
                    toret += new Counter(singleIon);
                }
                ArrayStartCharge = toret.ArrayStartCharge;
                ChargeStateArray = toret.ChargeStateArray;
            }
            /// <summary>
            /// Returns a new Counter that contains the top N chargestates
            /// </summary>
            /// <param name="N"></param>
            public Counter TopN(int N)
            {
                // An empty tally returns null.
                if (ChargeStateArray == null) { return null; }
                // Keeps the N largest entries; ties go to lower charges because the descending
                // sort is stable. The result is a new Counter spanning the lowest to the highest
                // kept charge, with 0 in the gaps, and this Counter is unchanged. Example: [5, 50,
                // 10, 30] from charge 6 with N = 2 keeps 50 at charge 7 and 30 at charge 9, giving
                // [50, 0, 30] from charge 7.
                KeyValuePair<double, int>[] sortedNth = ChargeStateArray.Select((x, i) => new KeyValuePair<double, int>(x, i)).OrderByDescending(x => x.Key).Take(N).ToArray();
                // minIndex is a charge: the lowest kept array index plus the start charge.
                int minIndex = sortedNth.Min(x => x.Value) + ArrayStartCharge;
                double[] newKCSA = new double[sortedNth.Max(x => x.Value) + ArrayStartCharge - minIndex + 1];
                var SortedByIndex = sortedNth.OrderBy(x => x.Value).ToArray();
                var subtracted = SortedByIndex[0].Value;
                for (int i = 0; i < SortedByIndex.Length; i++)
                {
                    var item = SortedByIndex[i];
                    newKCSA[item.Value - subtracted] = item.Key;
                }
                return new Counter(newKCSA, minIndex); ;

            }
            /// <summary>
            /// Adds one vote per candidate charge of each ion to this tally. Each step builds a new
            /// Counter through +, and only the final array and start charge are stored back.
            /// </summary>
            public void Add(IndexedLmzSingleIon[] singleIons)
            {
                Counter toret = this;
                foreach (var singleIon in singleIons)
                {
                    toret += new Counter(singleIon);
                }
                ArrayStartCharge = toret.ArrayStartCharge;
                ChargeStateArray = toret.ChargeStateArray;
            }
            /// <summary>
            /// Merges an integer tally into this one, in place, over the union of both charge
            /// ranges. This Counter must already hold an array, because its Length is read.
            /// </summary>
            private void updateArray(int[] newChargeStateArray, int newArrayStartCharge)
            {
                double[] chargeStates = ChargeStateArray;
                int z = ArrayStartCharge;
                var minz = (newArrayStartCharge < z) ? newArrayStartCharge : z;
                var max = ((newArrayStartCharge - minz + newChargeStateArray.Length) > (z - minz + chargeStates.Length)) ? newArrayStartCharge - minz + newChargeStateArray.Length : z - minz + chargeStates.Length;
                double[] zToPerson = new double[max]; //the size of the union of their votes.
                for (int i = 0; i < chargeStates.Length; i++)
                {
                    zToPerson[i + z - minz] += chargeStates[i]; //vote
                }
                for (int i = 0; i < newChargeStateArray.Length; i++)
                {
                    zToPerson[i + newArrayStartCharge - minz] += newChargeStateArray[i];
                }

                ArrayStartCharge = minz;
                ChargeStateArray = zToPerson;
            }
            /// <summary>
            /// Adds one vote for each of the ion's candidate charges to this tally, in place.
            /// </summary>
            public void Add(IndexedLmzSingleIon singleIon)
            {
                int[] newChargeStateArray = Enumerable.Repeat(1, singleIon.ChargeRange.Length).ToArray();
                int newArrayStartCharge = singleIon.ChargeRange[0];
                updateArray(newChargeStateArray, newArrayStartCharge);
            }
            /// <summary>
            /// Destructively normalize the CSA counter scores
            /// </summary>
            public void NormalizeCounter()
            {
                // Rescales so the entries add to 100, then truncates each to a whole number. The
                // total can therefore end slightly under 100, and entries below 1 become 0.
                // Example: [1, 1, 1] becomes 33.33 each, truncated to [33, 33, 33].
                double sum = ChargeStateArray.Sum();
                double norm = 100.0 / sum;
                for (int i = 0; i < ChargeStateArray.Length; i++)
                {
                    var newval = ChargeStateArray[i] * norm;
                    ChargeStateArray[i] = (int)newval;
                }
            }
            /// <summary>
            /// Charges outside the stored range count as 0 votes. A neighbour that lacks the
            /// expected charge therefore contributes nothing.
            /// </summary>
            public double GetValue(int charge)
            {
                if (charge >= ArrayStartCharge && charge <= ArrayStartCharge + ChargeStateArray.Length - 1)
                {
                    return ChargeStateArray[charge - ArrayStartCharge];
                }
                return 0;
            }
            /// <summary>
            /// Returns a new Counter over the union of both charge ranges, with the votes added
            /// slot by slot; neither input array is changed. When the left tally is empty, b itself
            /// is returned, so the result shares b's array.
            /// </summary>
            public static Counter operator +(Counter a, Counter b)
            {
                //CSA null is the instantiated null value.
                if (a.ChargeStateArray == null)
                {
                    return b;
                }
                double[] chargeStates = a.ChargeStateArray;
                int z = a.ArrayStartCharge;
                double[] newChargeStateArray = b.ChargeStateArray;
                int newArrayStartCharge = b.ArrayStartCharge;
                var minz = (newArrayStartCharge < z) ? newArrayStartCharge : z;
                // Example: [1, 1] from charge 5 plus [1, 1, 1] from charge 6. minz is 5 and the
                // length is the larger of 6 - 5 + 3 = 4 and 5 - 5 + 2 = 2, giving [1, 2, 1, 1]
                // from charge 5. Ranges that do not touch leave zeros between them.
                var max = ((newArrayStartCharge - minz + newChargeStateArray.Length) > (z - minz + chargeStates.Length)) ? newArrayStartCharge - minz + newChargeStateArray.Length : z - minz + chargeStates.Length;
                double[] zToPerson = new double[max]; //the size of the union of their votes.
                for (int i = 0; i < chargeStates.Length; i++)
                {
                    zToPerson[i + z - minz] += chargeStates[i];
                }
                for (int i = 0; i < newChargeStateArray.Length; i++)
                {
                    zToPerson[i + newArrayStartCharge - minz] += newChargeStateArray[i];
                }

                return new Counter(zToPerson, minz);
            }
        }
        /// <summary>
        /// A dictionary whose getter adds and returns new TValue() for a missing key, so reading
        /// can change its contents. Add goes through the setter, so it overwrites an existing key
        /// instead of throwing. Remove of a missing key does nothing.
        /// </summary>
        public class DefaultDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
        where TValue : new()
        {
            readonly IDictionary<TKey, TValue> _dictionary;

            public DefaultDictionary() => _dictionary = new Dictionary<TKey, TValue>();

            public TValue this[TKey key]
            {
                get
                {
                    if (!_dictionary.TryGetValue(key, out var keyValue))
                    {
                        var keyToAdd = new TValue();
                        Add(key, keyToAdd);
                        return keyToAdd;
                    }

                    return keyValue;
                }
                set => _dictionary[key] = value;
            }

            public ICollection<TKey> Keys => _dictionary.Keys;

            public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

            public void Add(TKey key, TValue value) => this[key] = value;

            public IEnumerable<TValue> GetValues()
            {
                foreach (var value in _dictionary.Values)
                    yield return value;
            }

            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() =>
                _dictionary.GetEnumerator();

            public void Remove(TKey key) => _dictionary.Remove(key);

            IEnumerator IEnumerable.GetEnumerator() => _dictionary.GetEnumerator();
        }

        /// <summary>
        /// Names of the settings the assigner reads, with display metadata for those marked
        /// CadmiumParameter. EnsureDefaultValues sets a value for each name.
        /// </summary>
        public class Parameters : ParametersBase
        {
            [CadmiumParameter(Name = "Minimum Charge", Description = "The minimum charge possible. This is usually set to 4-6, as STORI plot determination becomes more difficult at lower charges due to signal to noise. Used by the Z neighbor finder.", Type = typeof(int))]
            public static string MinCharge = "MinCharge";
            [CadmiumParameter(Name ="Maximum Charge", Description ="The max charge possible. Used by the Z neighbor finder.", Type =typeof(int))]
            public static string MaxCharge = "MaxCharge";
            public static string MinSlope = "MinSlope";
            public static string MaxSlope = "MaxSlope";
            [CadmiumParameter(Name = "Bin Size (ppm)", Description = "The size of bins in which ions are counted and vote together. Larger bins can lead to more cells being thrown away as they can become more ambiguous if they contain ions from different species. This can be beneficial if trying to observe the most abundant peaks and if one is not concerned with relative quantification.", Type = typeof(double), DecimalPlaces =2)]
            public static string PPM = "PPM";
            [CadmiumParameter(Name = "Minimum Ions In Bin", Description = "A cut off for bins. Bins with fewer than this number of ions are removed from the voting process.", Type = typeof(int))]
            public static string MinIonsInBin = "MinIonsInBin";
            [CadmiumParameter(Name = "Number of Charge Neighbors", Description = "How many Charge neighbors to use in voting on a charge (the same isotope in an envelope, but +/- n charge states.", Type = typeof(int))]
            public static string NumChargeNeighbors = "NumChargeNeighbors";
            [CadmiumParameter(Name = "Number of Isotope Neighbors", Description = "How many isotope neighbors to use when voting on a charge.", Type = typeof(int))]
            public static string NumIsotopeNeighbors = "NumIsotopeNeighbors";
            [CadmiumParameter(Name = "Charge Smear", Description = "Determines the 'smear' in the charge axis when finding bins to vote on. (i.e. look at +/- n charges from each bin determined by NumIsotopeNeighbors).", Type = typeof(int))]
            public static string ZWidth = "ZWidth";
            [CadmiumParameter(Name = "Isotope Smear", Description = "Determines the 'smear' in the isotope envelope when finding bins to vote on. (i.e. look at +/- n isotope neighbors from each bin determined by NumChargeNeighbors).", Type = typeof(int))]
            public static string IWidth = "IWidth";
            [CadmiumParameter(Name = "Number of Top Charge States", Description = "Number of charge states kept after the votes are tallied for a bin (higher scores are kept).", Type = typeof(int))]
            public static string NTopChargeStates = "NTopChargeStates";
            [CadmiumParameter(Name = "Number of Vote Rounds", Description = "The number of rounds of votes that the algorithm goes through. There are diminishing returns on more rounds, so there is a balance between rounds and processing time.", Type = typeof(int))]
            public static string NVoteRounds = "NVoteRounds";
            [CadmiumParameter(Name = "Probability Cutoff", Description = "The minimum probability that the best charge state is the right answer.", Type = typeof(double), DecimalPlaces = 2)]
            public static string ProbabilityCutoff = "ProbabilityCutoff";
            [CadmiumParameter(Name = "Minimum Initial Charge", Description = "The minimum initial charge an ion must have in order to be considered for voting.", Type = typeof(int))]
            public static string MinimumInitialCharge = "MinimumInitialCharge";
            [CadmiumParameter(Name = "Experimental Vote Weights", Description = "Modifies the weighting for isotopic neighbor voting.", Type = typeof(bool))]
            public static string ExperimentalVoteWeights = "ExperimentalVoteWeights";
            /// <summary>
            /// With these defaults, bins are 1.5e-6 wide in log m/z and need 2 ions. Each charge
            /// vote reaches 11 isotope positions and 4 partner charges, smeared by one bin along
            /// each axis. Each bin keeps its top 3 charges, 5 rounds run, and a winner needs at
            /// least half of its bin's votes.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(MinCharge, 4);
                SetParameter(MinimumInitialCharge, 4);
                SetParameter(MaxCharge, 250);
                SetParameter(MinSlope, 0);
                SetParameter(MaxSlope, 1e7);
                SetParameter(PPM, 1.5);
                SetParameter(MinIonsInBin, 2);
                SetParameter(NumChargeNeighbors, 2);
                SetParameter(NumIsotopeNeighbors, 5);
                SetParameter(ZWidth, 1);
                SetParameter(IWidth, 1);
                SetParameter(NTopChargeStates, 3);
                SetParameter(NVoteRounds, 5);
                SetParameter(ProbabilityCutoff, 0.5);
                SetParameter(ExperimentalVoteWeights, false);
            }
        }
    }
}
