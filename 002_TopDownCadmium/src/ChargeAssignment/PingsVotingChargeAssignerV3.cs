/*
 * Assigns charge states to single ions by binning them on a grid keyed by a log m/z index and a
 * slope-based charge estimate, then letting the bins vote on each other's charge over several
 * rounds. Assign builds the slope regression, the log m/z indexer and the charge-neighbor table
 * and passes them to SlopeLmzGrid. It then calls CreateGrid, TwoStageIterate and AddChargesToCips
 * in that order, because voting reads grid state that CreateGrid fills. Each bin keeps a Counter
 * of scores over consecutive charges, normalized to sum 100, and pushes weighted votes to its
 * isotope-related and charge-related bins. Optional filters then drop outlier or isolated bins,
 * and low-scoring ions are discarded.
 */
using System.Collections.Concurrent;
using System.Collections;
using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.Distributions;
using TopDown.SpectralProcessing;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.Cadmium.ChargeAssignment;

/// <summary>
/// PingsVotingChargeAssignerV3 is a class that assigns charge states to single ions (CIPs).
/// It supports charge assignments using isotope relationships.
/// </summary>
public class PingsVotingChargeAssignerV3 : IChargeAssigner
{
    private Parameters _parameters;
    /// <summary>
    /// Optional; every use goes through ?. so a null aggregator only skips counting the ions
    /// rejected at each threshold.
    /// </summary>
    private ThresholdAggregator _aggregator;
    private IChargeData _chargeData;
    /// <summary>
    /// Handed to PingChargeFinder and SlopeLmzGrid; the grid uses it for its parallel loops.
    /// </summary>
    private ParallelOptions _po;

    /// <summary>
    /// Wraps an input ion and adds grid coordinates and voting results. Identity and timing
    /// properties pass through to OriginalIon, while Charge, LMz, LMzIndex, ZIndex and ChargeScore
    /// are set by PingChargeFinder.ProcessCIP and SlopeLmzGrid.AddChargesToCips.
    /// </summary>
    public class IndexedLmzSingleIon : IChargeAssignedIon
    {
        public IndexedLmzSingleIon(
            ISingleIon originalIon,
            int[] chargeRange)
        {
            OriginalIon = originalIon;
            ChargeRange = chargeRange;
        }

        public ISingleIon OriginalIon { get; }

        public int ScanNumber => OriginalIon.ScanNumber;

        public int IonNumber => OriginalIon.IonNumber;

        public double Mz => OriginalIon.Mz;

        /// <summary>
        /// Log of (Mz − 1.00728), the coordinate that LmzIndexer bins.
        /// </summary>
        public double LMz { get; set; }

        public double Slope => OriginalIon.Slope;

        public int Charge { get; set; }

        /// <summary>
        /// Bin index from LmzIndexer.GetIndex(LMz); the first half of the grid key.
        /// </summary>
        public int LMzIndex { get; set; }

        /// <summary>
        /// Charge estimated from the slope when the ion is indexed. Unlike Charge it is never
        /// changed by voting, so it stays the second half of the grid key that AddChargesToCips
        /// uses to find the ion's bin again.
        /// </summary>
        public int ZIndex { get; set; }

        /// <summary>
        /// The winning charge's share of its bin's total score, in 0..1 once counters are
        /// normalized; 0 when the ion's bin was removed.
        /// </summary>
        public double ChargeScore { get; set; }

        /// <summary>
        /// Consecutive candidate charges around the slope estimate, lowest first;
        /// Counter(IndexedLmzSingleIon) seeds one slot per entry.
        /// </summary>
        public int[] ChargeRange { get; }

        public double? TimeOfBirth => OriginalIon.TimeOfBirth;

        public double? TimeOfDeath => OriginalIon.TimeOfDeath;

        public double? RSquared => OriginalIon.RSquared;

        /// <summary>
        /// Constant 1.0 for every ion, whatever OriginalIon holds.
        /// </summary>
        public double MzIntensity => 1.0;

        public double MassIntensity => 1.0;

        public int StoriGroupId => OriginalIon.StoriGroupId;

        public bool IsMultiIonProduct => OriginalIon.IsMultiIonProduct;

        public double InverseInjectionTimeSeconds => OriginalIon.InverseInjectionTimeSeconds;

        public double? FrequencyCorrectionMzDistance => OriginalIon.FrequencyCorrectionMzDistance;
    }

    public PingsVotingChargeAssignerV3(
        IChargeData chargeData,
        Parameters parameters,
        ThresholdAggregator aggregator = null,
        ParallelOptions po = null)
    {
        _chargeData = chargeData;
        _parameters = parameters;
        _aggregator = aggregator;
        _po = po;
    }

    /// <summary>
    /// Runs the full pipeline and returns the ions that kept a charge. With NVoteRounds of 0 no
    /// votes are cast, but the ions still go through CreateGrid and AddChargesToCips, so the result
    /// is every ion that passed MinimumInitialCharge, with charge 0 where its bin fell below
    /// MinIonsInBin, and no probability cutoff is applied.
    /// </summary>
    public IChargeAssignedIon[] Assign(
        ISingleIon[] cips,
        CancellationToken token = default,
        IProgress<double> progress = null)
    {
        // Fits the charge-versus-slope regression once; every ion's initial charge comes from it.
        var pingChargeFinder = new PingChargeFinder(_chargeData, _po);
        var ppm = _parameters.GetParameter<double>(Parameters.PPM);

        // Index 0 lies at the smallest ion's log m/z, so ion indices start near 0; PPM sets the
        // bin width.
        var lMZIndexer = new LmzIndexer(FindLogMinMz(cips), ppm);
        // The table covers MinCharge..MaxCharge only; a bin voting with a charge outside that
        // range gets no charge neighbors.
        var zneighborFinder = new ZneighborFinder(
            _parameters.GetParameter<int>(Parameters.MinCharge),
            _parameters.GetParameter<int>(Parameters.MaxCharge));

        var slopeLmzGrid = new SlopeLmzGrid(
            cips,
            lMZIndexer,
            zneighborFinder,
            pingChargeFinder,
            _parameters,
            _aggregator,
            _po);

        // Must run before voting: it fills the bins, vote multipliers and key set that every later
        // step reads.
        slopeLmzGrid.CreateGrid();

        TwoStageIterate(slopeLmzGrid, token, progress);

        // Writes the winning charge and its share back onto each processed ion; ions whose bin was
        // removed get charge 0 and score 0.
        var indexedCipsWithCharges = slopeLmzGrid.AddChargesToCips();

        if (_parameters.GetParameter<int>(Parameters.NVoteRounds) == 0)
            return indexedCipsWithCharges;

        // ChargeScore is a fraction, so the cutoff is compared on 0..1; with the default 0.5 an
        // ion's charge must hold at least half of its bin's score.
        var filteredCipsWithCharges = FilterIons(
            indexedCipsWithCharges,
            _parameters.GetParameter<double>(Parameters.ProbabilityCutoff));

        // Counts only the ions that survived the cutoff.
        _aggregator?.Increment(ThresholdEvent.ChargeAssigned, filteredCipsWithCharges.Length);

        return filteredCipsWithCharges;
    }

    /// <summary>
    /// Accesses and modifies the SlopeLmzGrid to vote and add charge states to the ions.
    /// </summary>
    /// <param name="slopeLmzGrid">The SlopeLmzGrid containing the necessary parameters and calculations.</param>
    /// <param name="token">The cancellation token used to cancel the vote process.</param>
    /// <param name="progress">An optional callback to report progress.</param>
    public void TwoStageIterate(
        SlopeLmzGrid slopeLmzGrid,
        CancellationToken token = default,
        IProgress<double> progress = null)
    {
        var doubleIonFilterOn = _parameters.GetParameter<bool>(Parameters.DoubleIonFilter);
        var isolatedIonFilterOn = _parameters.GetParameter<bool>(Parameters.IsolatedIonFilter);
        var iterationCounter = 1;
        var nVoteRounds = _parameters.GetParameter<int>(Parameters.NVoteRounds);
        var nChargeRounds = _parameters.GetParameter<int>(Parameters.NChargeRounds);
        var progressStep = 0;
        // Each early round takes two passes and each late round one, plus one step per enabled
        // filter. With defaults (5 rounds, 3 charge rounds, both filters) that is 2·2 + 3 + 2 = 9
        // steps, so each step reports a 1/9 slice of progress.
        var totalVoteSteps = (nVoteRounds - nChargeRounds) * 2 + nChargeRounds;
        if (doubleIonFilterOn)
            totalVoteSteps++;
        if (isolatedIonFilterOn)
            totalVoteSteps++;
        var progressMultplier = 1.0 / totalVoteSteps;

        // Rounds 1..nVoteRounds − nChargeRounds use isotope neighbors only; the remaining
        // nChargeRounds rounds add charge neighbors. With defaults, rounds 1–2 are isotope-only
        // and rounds 3–5 combined.
        for (; iterationCounter <= nVoteRounds; iterationCounter++)
        {
            // two steps: isotope skip, then isotope neighbors
            if (iterationCounter <= nVoteRounds - nChargeRounds)
            {
                // Skip pass: votes reach isotopes beyond the per-bin skip from CaclulateIsoSkips,
                // or only the bin itself when no skip was found.
                slopeLmzGrid.UpdateCounterByVote(
                    _parameters,
                    token,
                    progress,
                    (double)(progressStep++) * progressMultplier,
                    progressMultplier,
                    isoSkip: true,
                    zNeighbors: false);

                // Plain pass over the nearest NumIsotopeNeighbors isotope positions on each side.
                slopeLmzGrid.UpdateCounterByVote(
                    _parameters,
                    token,
                    progress,
                    (double)(progressStep++) * progressMultplier,
                    progressMultplier,
                    isoSkip: false,
                    zNeighbors: false);
            }
            else
            {
                // isotope neighbors plus charge neighbors
                slopeLmzGrid.UpdateCounterByVote(
                    _parameters,
                    token,
                    progress,
                    (double)(progressStep++) * progressMultplier,
                    progressMultplier,
                    isoSkip: false,
                    zNeighbors: true);
            }

            // Filters run once, after the last round, on the bins still in the grid. The
            // double-ion filter refreshes the key set before the isolated-ion filter runs, so bins
            // it removes are not counted as anyone's neighbors.
            if (iterationCounter == nVoteRounds)
            {
                if (doubleIonFilterOn)
                {
                    slopeLmzGrid.FilterByAlternatingVoteOutliers(
                        _parameters,
                        token,
                        progress,
                        (double)(progressStep++) * progressMultplier,
                        progressMultplier
                    );
                }
                if (isolatedIonFilterOn)
                {
                    slopeLmzGrid.FilterIsolatedIons(
                        _parameters,
                        token,
                        progress,
                        (double)(progressStep++) * progressMultplier,
                        progressMultplier
                        );
                }
            }
        }
    }

    /// <summary>
    /// Returns log(min Mz − 1.00728), the origin of the log m/z index. With an empty array the
    /// minimum stays double.MaxValue; a minimum Mz at or below 1.00728 gives -Infinity or NaN as
    /// the origin.
    /// </summary>
    private static double FindLogMinMz(ISingleIon[] cips)
    {
        var minMz = double.MaxValue;
        for (var i = 0; i < cips.Length; i++)
            minMz = Math.Min(minMz, cips[i].Mz);
        return Math.Log(minMz - 1.00728);
    }

    /// <summary>
    /// Keeps ions whose ChargeScore reaches the cutoff. Rejected ions are set to charge 0 in place,
    /// and only those that still held a nonzero charge are counted as failing the cutoff, so ions
    /// already zeroed by bin removal are not counted again.
    /// </summary>
    public IChargeAssignedIon[] FilterIons(IndexedLmzSingleIon[] cips, double probabilityCutoff)
    {
        List<IChargeAssignedIon> assignedCarges = new List<IChargeAssignedIon>();
        for (int i = 0; i < cips.Length; i++)
        {
            if (cips[i].ChargeScore >= probabilityCutoff)
                assignedCarges.Add(cips[i]);
            else
            {
                if (cips[i].Charge > 0)
                    _aggregator?.Increment(ThresholdEvent.FailedVotingProbabilityCutoff, 1);
                cips[i].Charge = 0;
            }
        }

        return assignedCarges.ToArray();
    }

    /// <summary>
    /// Copies the list to an array and delegates; the returned sequence is that array of kept ions.
    /// </summary>
    public IEnumerable<IChargeAssignedIon> Assign(
        IList<ISingleIon> cips,
        CancellationToken token = default,
        IProgress<double> progress = null)
    {
        var cipArray = cips.ToArray();
        return Assign(cipArray, token, progress);
    }

    /// <summary>
    /// Estimates the charge states of ions from their slopes.
    /// </summary>
    public class PingChargeFinder
    {
        private IChargeData _chargeData;
        private readonly ParallelOptions _po;
        /// <summary>
        /// Slope per unit charge, from a line through the origin fitted to the charge data;
        /// ChargeFromSlope divides by it.
        /// </summary>
        private double _regSlope = 0f;
        public PingChargeFinder(
            IChargeData chargeData,
            ParallelOptions po)
        {
            _chargeData = chargeData;
            _po = po;
            // Fitted once here, so all ions of one run share the same regression.
            _regSlope = GetRegress();
        }


        /// <summary>
        /// Indexes an ion by its log m/z and by the charge estimated from its slope,
        /// with a range of possible charges around that charge.
        /// </summary>
        public IndexedLmzSingleIon ProcessCIP(
            ISingleIon singleIon,
            LmzIndexer lMZIndexer
        )
        {
            // Range and initial charge both come from the same rounded slope/_regSlope, so the
            // range contains Charge and is centered on it unless clipped at 1.
            var chargeRange = GetChargeRange(singleIon.Slope);
            // Same offset and log as FindLogMinMz, so LMzIndex is measured from the smallest ion.
            var lmZ = Math.Log(singleIon.Mz - 1.00728);
            // Charge and ZIndex start equal; later only Charge is overwritten.
            var z = ChargeFromSlope(singleIon.Slope);
            var indexedIon = new IndexedLmzSingleIon(singleIon, chargeRange)
            {
                Charge = z,
                LMz = lmZ,
                LMzIndex = lMZIndexer.GetIndex(lmZ),
                ZIndex = z
            };
            return indexedIon;
        }

        /// <summary>
        /// Spans z ± max(2, z·10/100) with integer division, clipped below at 1. Examples: z = 40
        /// gives 36..44, z = 10 gives 8..12, z = 1 gives 1..3.
        /// </summary>
        private int[] GetChargeRange(double slope)
        {
            var z = ChargeFromSlope(slope);
            var chargeUnder = Math.Max(2, z * 10 / 100);  // 10%, at least 2
            var minCharge = Math.Max(1, z - chargeUnder);
            var rangeList = new List<int>();
            for (var i = minCharge; i <= z + chargeUnder; i++)
                rangeList.Add(i);

            return rangeList.ToArray();
        }

        /// <summary>
        /// Fit.LineThroughOrigin takes the charges as x and the per-charge means as y, so the
        /// result is mean slope per unit charge.
        /// </summary>
        private double GetRegress()
        {
            return Fit.LineThroughOrigin(_chargeData.SingleChargeDatas.Select(x => (double)x.Charge).ToArray(),
                _chargeData.SingleChargeDatas.Select(x => x.Mean).ToArray());
        }

        /// <summary>
        /// Math.Round uses its default round-half-to-even rule: with _regSlope 2.0 a slope of 81
        /// gives 40.5 and becomes 40, while 83 gives 41.5 and becomes 42.
        /// </summary>
        private int ChargeFromSlope(double slope)
        {
            return (int)Math.Round(float_z_from_slope(slope));
        }
        private double float_z_from_slope(double slope)
        {
            return slope / _regSlope;
        }

    }

    /// <summary>
    /// Computes log m/z positions of isotope peaks around one log m/z at a given charge.
    /// </summary>
    public class IsotopicNegiborhood
    {
        /// <summary>
        /// Isotope spacing in m/z units is this value divided by the charge.
        /// </summary>
        private const double mass_c_delta = 1.00335;
        /// <param name="lmz">the log mass divided by z of an ion</param>
        /// <param name="charge">the charge of the ion</param>
        /// <param name="numberIsotopes">the number of isotopes to look at.</param>
        public static Tuple<double[], int[]> GetIsoNeghbors(double lmz, int charge, int numberIsotopes, int nSkip)
        {
            // Offsets are added in linear space and logged again, so in log units the spacing
            // shrinks as m/z grows.
            var mz = Math.Exp(lmz);
            // The center sits at index numberIsotopes − nSkip, with offsets
            // nSkip+1..numberIsotopes to its right and mirrored to its left. Example: lmz = log
            // 1000, charge 10, numberIsotopes 2, nSkip 0 gives the logs of 999.79933, 999.899665,
            // 1000, 1000.100335 and 1000.20067. numberIsotopes 0 returns only the center.
            var lmzArray = new double[(numberIsotopes - nSkip) * 2 + 1];
            var iInit = numberIsotopes - nSkip;
            lmzArray[numberIsotopes - nSkip] = lmz;
            var indexChange = new int[lmzArray.Length];
            for (var i = 1; i <= numberIsotopes - nSkip; i++)
            {
                lmzArray[iInit + i] = Math.Log(mz + (nSkip + i) * mass_c_delta / charge);
                lmzArray[iInit - i] = Math.Log(mz - (nSkip + i) * mass_c_delta / charge);
                // indexChange counts positions from the center, not isotope numbers, so with a
                // skip the first position beyond it is still ±1.
                indexChange[iInit + i] = i;
                indexChange[iInit - i] = -i;
            }
            return new Tuple<double[], int[]>(lmzArray, indexChange);
        }
    }


    /// <summary>
    /// Precomputes, for each charge in MinCharge..MaxCharge, the log shifts that move a log m/z
    /// from that charge to up to _nZNeighbors charges below and above, and applies them to sets of
    /// isotope positions.
    /// </summary>
    public class ZneighborFinder
    {
        private int _minCharge;
        private int _maxCharge;
        private int _nZNeighbors;
        /// <summary>
        /// Keyed by charge. The below array is shorter for small charges, so it never reaches
        /// charge 0.
        /// </summary>
        public Dictionary<int, (ZDeltas[] ZDeltasBelow, ZDeltas[] ZDeltasAbove)>
            ZNeighborDeltas
        { get { return _ZNeighborDeltas; } set { _ZNeighborDeltas = value; } }
        private Dictionary<int, (ZDeltas[] ZDeltasBelow, ZDeltas[] ZDeltasAbove)> _ZNeighborDeltas = new Dictionary<int, (ZDeltas[] zDeltasBelow, ZDeltas[] zDeltasAbove)>();

        /// <summary>
        /// nZNeighbors defaults to 10 and Assign does not pass it, so lookups are capped at 10
        /// neighbors per side.
        /// </summary>
        public ZneighborFinder(int minCharge, int maxCharge, int nZNeighbors = 10)
        {
            _minCharge = minCharge;
            _maxCharge = maxCharge;
            _nZNeighbors = nZNeighbors;
            FillZNeighborhood();
        }

        private void FillZNeighborhood()
        {
            for (var i = _minCharge; i <= _maxCharge; i++)
            {
                // Charge i has at most i − 1 lower charges: charge 4 gets 3 below entries (3, 2,
                // 1) and 10 above (5..14).
                var ZeltaBelow = new ZDeltas[i > _nZNeighbors ? _nZNeighbors : i - 1];
                var ZeltaAbove = new ZDeltas[_nZNeighbors];
                // LzDelta = log i − log(i ± m), so adding it to log x gives log(x·i/(i ± m)).
                // Example: for i = 10, m = 1 the below entry is charge 9 with LzDelta ≈ 0.10536,
                // raising the value by the factor 10/9.
                var precudedLMZ = Math.Log(i);
                for (var m = 1; m <= _nZNeighbors; m++)
                {
                    if (m - 1 < ZeltaBelow.Length)
                        ZeltaBelow[m - 1] = new ZDeltas
                        {
                            ZDelta = i - m,
                            LzDelta = precudedLMZ - Math.Log(i - m)
                        };
                    // Above entries may exceed _maxCharge; GetChargeRelatedlmz skips those.
                    ZeltaAbove[m - 1] = new ZDeltas
                    {
                        ZDelta = i + m,
                        LzDelta = precudedLMZ - Math.Log(i + m)
                    };
                }
                _ZNeighborDeltas.Add(i, (ZeltaBelow, ZeltaAbove));
            }
        }

        /// <summary>
        /// For a given LMZ return the array of LMZs that are related by charge.
        /// Also returns the Charges that are related.
        /// The charge index is always in the first part of the tuple.
        /// The lmz index is always in the second part of the tuple.
        /// </summary>
        public ZlmzArray[] GetChargeRelatedlmz(Tuple<double[], int[]> lmzs, int z, int numberZNeighbors)
        {
            var indexedChargeDeltas = new List<ZDeltas>();
            // A charge outside the table gets no charge neighbors at all.
            if (!_ZNeighborDeltas.TryGetValue(z, out var chargeDeltas))
                return new ZlmzArray[0];
            (ZDeltas[] ZeltasBelow, ZDeltas[] ZeltasAbove) = chargeDeltas;
            // Interleaves below and above deltas by distance, up to numberZNeighbors per side.
            // numberZNeighbors 0 yields arrays with empty Zlmzs, which is how the isotope-only
            // passes turn charge neighbors off.
            for (var i = 0; i < numberZNeighbors; i++)
            {
                if (i < ZeltasBelow.Length)
                    indexedChargeDeltas.Add(ZeltasBelow[i]);
                if (i < ZeltasAbove.Length)
                    indexedChargeDeltas.Add(ZeltasAbove[i]);
            }
            // One ZlmzArray per isotope position, in the same order as lmzs.
            var indexedChargeLmzs = new ZlmzArray[lmzs.Item1.Length];
            for (var lmzArrayItem = 0; lmzArrayItem < lmzs.Item1.Length; lmzArrayItem++)
            {
                var lmzChargs = new List<ZLmz>();
                foreach (var deltaZ in indexedChargeDeltas)
                {
                    if (deltaZ.ZDelta <= 0 || deltaZ.ZDelta > _maxCharge)
                        continue;  // no charge states in mass spec below 1 or above the maximum charge
                    // relIso carries the isotope position's offset and relZ the charge change;
                    // both later index the vote weight matrix. The charge shift is applied to
                    // every isotope position, not only the center.
                    var lmzCharge = new ZLmz
                    {
                        Charge = deltaZ.ZDelta,
                        LMZ = lmzs.Item1[lmzArrayItem] + deltaZ.LzDelta,
                        relIso = lmzs.Item2[lmzArrayItem],
                        relZ = deltaZ.ZDelta - z
                    };
                    lmzChargs.Add(lmzCharge);
                }
                var theArray = new ZlmzArray
                {
                    startlmz = lmzs.Item1[lmzArrayItem],
                    Zlmzs = lmzChargs.ToArray(),
                    startCharge = z
                };
                indexedChargeLmzs[lmzArrayItem] = theArray;
            }
            return indexedChargeLmzs;
        }

        /// <summary>
        /// startlmz is the isotope position, startCharge the voting charge, and Zlmzs its
        /// charge-shifted copies.
        /// </summary>
        public class ZlmzArray
        { public ZLmz[] Zlmzs { get; set; } public double startlmz { get; set; } public int startCharge { get; set; } }
        public class ZLmz
        { public int Charge { get; set; } public double LMZ { get; set; } public int relIso { get; set; } public int relZ { get; set; } }
        /// <summary>
        /// One precomputed charge shift: the target charge and its log offset.
        /// </summary>
        public class ZDeltas { public int ZDelta { get; set; } public double LzDelta { get; set; } }
    }
    /// <summary>
    /// Maps log m/z to integer bins of fixed width in log space. A small log difference
    /// approximates a relative difference, so each bin is about ppm parts per million wide.
    /// </summary>
    public class LmzIndexer
    {
        private double _logMzMin;
        private double _ppm;

        public LmzIndexer(double logMzMin, double ppm = 5.0)
        {
            _logMzMin = logMzMin;
            // Stored as a fraction: the default 1.5 ppm becomes 1.5e-6.
            _ppm = ppm * 1e-6;
        }

        /// <summary>
        /// Rounds to the nearest bin. Example at 1.5 ppm: an lmz 1.0e-5 above the origin gives
        /// 6.67, so bin 7. Values below the origin give negative indices.
        /// </summary>
        public int GetIndex(double lmz)
        {
            return (int)Math.Round((lmz - _logMzMin) / _ppm);
        }

        /// <summary>
        /// Inverse of GetIndex at the bin center; passing an index through both returns the same
        /// index.
        /// </summary>
        public double GetLmzFromIndex(int anIndex)
        {
            return anIndex * _ppm + _logMzMin;
        }

        /// <summary>
        /// Only exponentiates; the 1.00728 subtracted before the log is not added back.
        /// </summary>
        public double GetMzFromLmz(double lmz)
        {
            return Math.Exp(lmz);
        }
    }
    /// <summary>
    /// Holds the voting grid: bins keyed by (log m/z index, initial charge), each with a Counter of
    /// charge scores and an ion count. CreateGrid fills it, UpdateCounterByVote runs one round, the
    /// filters remove bins, and AddChargesToCips reads the results. Neighbor keys are filtered to
    /// existing bins, so voting never adds bins; only thresholds and filters change the set.
    /// </summary>
    public class SlopeLmzGrid
    {
        private const double mass_c_delta = 1.00335;
        private ISingleIon[] _lmzIons;
        private IndexedLmzSingleIon[] _processedCips;
        private LmzIndexer _lMzIndexer;
        private ZneighborFinder _zneighborFinder;
        private PingChargeFinder _ChargeFinder;
        private Parameters _parameters;
        private ThresholdAggregator _aggregator;
        /// <summary>
        /// Per-bin charge scores. It is a DefaultDictionary, so reading a missing key inserts an
        /// empty Counter.
        /// </summary>
        private DefaultDictionary<Tuple<int, int>, Counter> _OCC;
        /// <summary>
        /// Per-bin ion count, which multiplies every vote the bin casts. Filters after CreateGrid
        /// leave the entries of removed bins in place.
        /// </summary>
        private Dictionary<Tuple<int, int>, int> _VoteMultiplier;
        /// <summary>
        /// Snapshot of _OCC's keys. Neighbor filtering, replace, trim and normalize iterate it, so
        /// it must be refreshed after any removal.
        /// </summary>
        private HashSet<Tuple<int, int>> _OCCKeys;
        /// <summary>
        /// Weight indexed by [|relZ|, |relIso|]; both offsets must stay below 100.
        /// </summary>
        private float[,] _Vote2DMatrix;
        private readonly ParallelOptions _po;
        /// <summary>
        /// Per-bin isotope skip from CaclulateIsoSkips. It is null until the first
        /// UpdateCounterByVote, so any isoSkip lookup needs that call first.
        /// </summary>
        private IDictionary<Tuple<int, int>, int> _isoSkips;
        /// <summary>
        /// Highest isotope number searched for a skip; bins with no skip within it vote only on
        /// themselves in skip passes.
        /// </summary>
        private int maxIsoSkips = 50;
        public SlopeLmzGrid(ISingleIon[] inputIons, LmzIndexer lMzIndexer, ZneighborFinder zneighborFinder, PingChargeFinder ChargeFinder,
            Parameters parameters, ThresholdAggregator aggregator, ParallelOptions po)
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
        /// Writes one CSV row per bin: the indices, the log m/z, a slope column fixed at 0, the ion
        /// count, then charge and probability pairs by descending score. Rows end with a bare
        /// carriage return. CreateGridFromPings reads this layout back.
        /// </summary>
        private void OutputPingsCsv_Iter(string filepath)
        {
            using (var writer = new StreamWriter(filepath))
            {
                writer.WriteLine(
                    "lmz_i, slope_i,lmz,slope,intensity,z0,probability0,z1,probability1,z2,probability2,z3,probability3,z4,probability4,z5,probability5,z6,probability6,z7,probability7,z8,probability8");

                foreach (var key in _OCC.Keys)
                {
                    var lmzIndx = key.Item1;
                    var slopeIndx = key.Item2;
                    var lmz = _lMzIndexer.GetLmzFromIndex(lmzIndx);
                    var slope = 0.0;
                    var voteTotal = _VoteMultiplier[key];
                    var chargeProbabilites = _OCC[key];
                    var chargeProInd = new Tuple<int, float>[chargeProbabilites.ChargeStateArray.Length];
                    for (var i = chargeProbabilites.ArrayStartCharge;
                        i < chargeProbabilites.ArrayStartCharge + chargeProbabilites.ChargeStateArray.Length;
                        i++)
                        chargeProInd[i - chargeProbabilites.ArrayStartCharge] =
                            new Tuple<int, float>(i, chargeProbabilites.ChargeStateArray[i - chargeProbabilites.ArrayStartCharge]);
                    var chargeProOrdered = chargeProInd.OrderByDescending(x => x.Item2).ToArray();
                    writer.Write($"{lmzIndx},{slopeIndx},{lmz},{slope},{voteTotal}");
                    foreach (var charge in chargeProOrdered)
                        writer.Write($",{charge.Item1},{charge.Item2 / 100}");

                    writer.Write("\r");
                }
            }
        }


        /// <summary>
        /// Rebuilds _OCC and _VoteMultiplier from a CSV in the OutputPingsCsv_Iter layout, then
        /// drops bins below MinIonsInBin as CreateGrid does. It builds the weight matrix but not
        /// _processedCips.
        /// </summary>
        private void CreateGridFromPings(string iter0File)
        {
            var voting = new Dictionary<Tuple<int, int>, int>(); ;
            var neighborZ = _parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            _Vote2DMatrix = VoteWeights.Create2dWeights(wtStdZ: neighborZ / 2);

            using (var reader = new StreamReader(iter0File))
            {
                var header = reader.ReadLine();
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine().Split(',');
                    var lmzIndex = int.Parse(line[0]);
                    var slopeIndex = int.Parse(line[1]);
                    var lmz = double.Parse(line[2]);
                    // Column 4 is the ion count, truncated to int; column 3 is not read.
                    var intensity = (int)double.Parse(line[4]);
                    var key = new Tuple<int, int>(lmzIndex, slopeIndex);
                    var chargeArray = new List<Tuple<int, float>>();
                    // Pairs start at column 5; the bound line.Length − 1 ensures line[i + 1]
                    // exists.
                    for (var i = 5; i < line.Length - 1; i += 2)
                    {
                        var charge = int.Parse(line[i]);
                        // Multiplies back to the 0..100 scale.
                        var prob = float.Parse(line[i + 1]) * 100;
                        chargeArray.Add(new Tuple<int, float>(charge, prob));
                    }
                    // Sorted by charge, the scores are laid out in consecutive slots from the
                    // lowest listed charge, one slot per pair.
                    var order = chargeArray.OrderBy(x => x.Item1);
                    // Dictionary.Add throws if a key repeats in the file.
                    voting.Add(key, intensity);
                    var chargeArrayTrim = order.Select(x => x.Item2).ToArray();
                    var ArrayStart = order.First().Item1;
                    _OCC[key] += new Counter(chargeArrayTrim, ArrayStart);
                }

                var minIons = _parameters.GetParameter<int>(nameof(Parameters.MinIonsInBin));
                // Iterates a snapshot, because removing from _OCC while enumerating its live key
                // collection would throw.
                _OCCKeys = _OCC.Keys.ToHashSet();
                foreach (var key in _OCCKeys)
                {
                    if (voting[key] < minIons)
                    {
                        _OCC.Remove(key);
                        _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, voting[key]);
                        voting.Remove(key);
                    }
                }

                _OCCKeys = new HashSet<Tuple<int, int>>(_OCC.Keys);
                _VoteMultiplier = voting;
            }
        }

        /// <summary>
        /// Create Grid I.e. update _OCC
        /// </summary>
        public void CreateGrid(bool normalize = true)
        {
            var neighborZ = _parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            // Integer division: the default 2 charge neighbors give a standard deviation of 1 for
            // the charge weights.
            _Vote2DMatrix = VoteWeights.Create2dWeights(wtStdZ: neighborZ / 2);

            var minimumInitialCharge = _parameters.GetParameter<int>(Parameters.MinimumInitialCharge);

            var ProcessedCips = new ConcurrentBag<IndexedLmzSingleIon>();
            // Parallel processed input ions
            Parallel.ForEach(
                _lmzIons,
                _po,
                (cip) =>
                {
                    if (cip != null)
                    {
                        IndexedLmzSingleIon indexedIon = _ChargeFinder.ProcessCIP(cip, _lMzIndexer);
                        // Ions below MinimumInitialCharge never enter the grid or _processedCips,
                        // so they are absent from every result.
                        if (indexedIon != null && indexedIon.Charge >= minimumInitialCharge)
                            ProcessedCips.Add(indexedIon);
                        else
                            _aggregator?.Increment(ThresholdEvent.FailedMinimumCharge, 1);
                    }
                });


            var vote = new Dictionary<Tuple<int, int>, int>();
            // Count the cips per lmz and charge index and add their counters
            foreach (var cip in ProcessedCips)
            {
                var lmzDev = new Tuple<int, int>(cip.LMzIndex, cip.ZIndex);
                if (vote.ContainsKey(lmzDev))
                    vote[lmzDev] += 1;
                else
                    vote.Add(lmzDev, 1);
                // The first += on a key reads an empty Counter, which operator + replaces with the
                // ion's counter; later ions add 1 to each slot of their range. All ions in one bin
                // share the same ZIndex and so the same range.
                _OCC[lmzDev] += new Counter(cip);
            }


            _processedCips = ProcessedCips.ToArray();
            var minIons = _parameters.GetParameter<int>(nameof(Parameters.MinIonsInBin));
            _OCCKeys = _OCC.Keys.ToHashSet();
            foreach (var key in _OCCKeys)
            {
                // With the default MinIonsInBin of 2, single-ion bins are dropped here and their
                // ions end with charge 0.
                if (vote[key] < minIons)
                {
                    _OCC.Remove(key);
                    _aggregator?.Increment(ThresholdEvent.FailedMinimumIonsInBin, vote[key]);
                    vote.Remove(key);
                }
            }

            if (normalize)
            {
                // Normalize the charge states based in the most likely charge state initially
                foreach (var zLmzIntensity in _OCC)
                {
                    for (var i = 0; i < zLmzIntensity.Value.ChargeStateArray.Length; i++)
                    {
                        // Accumulated counts are overwritten: every slot becomes 1.0 and the slot
                        // at the bin's own ZIndex 1.01. Example: range 8..12 at ZIndex 10 becomes
                        // 1, 1, 1.01, 1, 1, sum 5.01, so about 19.96 each and 20.16 at charge 10
                        // after NormalizeCounter.
                        if (zLmzIntensity.Key.Item2 == zLmzIntensity.Value.ArrayStartCharge + i)
                            zLmzIntensity.Value.ChargeStateArray[i] = 1.01f;
                        else
                            zLmzIntensity.Value.ChargeStateArray[i] = 1.0f;
                    }
                    zLmzIntensity.Value.NormalizeCounter();
                }
            }

            // Rebuilt from _OCC so the key set matches the surviving bins.
            _OCCKeys = new HashSet<Tuple<int, int>>(_OCC.Keys);
            // Vote multipliers are the raw ion counts per bin.
            _VoteMultiplier = vote;
        }

        /// <summary>
        /// Runs one round of votes and replaces the counters with the trimmed and normalized results.
        /// </summary>
        public void UpdateCounterByVote(Parameters parameters,
            CancellationToken token,
            IProgress<double> progress,
            double progressShift,
            double progressMultiplier,
            bool isoSkip,
            bool zNeighbors)
        {
            var nIsoNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
            var keySmear = new Tuple<int, int>(
                parameters.GetParameter<int>(Parameters.IWidth),
                parameters.GetParameter<int>(Parameters.ZWidth));
            var nTopCharge = parameters.GetParameter<int>(nameof(Parameters.NTopChargeStates));
            // Recomputed every round for the current key set.
            _isoSkips = CaclulateIsoSkips();
            IDictionary<Tuple<int, int>, Counter> newPoll;
            // Passing 0 charge neighbors restricts the vote to isotope positions.
            if (zNeighbors)
            {
                var nZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
                newPoll = RunUnifiedPoll(nZNeighbors, nIsoNeighbors, keySmear,
                    token,
                    progress,
                    progressShift,
                    progressMultiplier,
                    isoSkip);
            }
            else
            {
                newPoll = RunUnifiedPoll(0, nIsoNeighbors, keySmear,
                    token,
                    progress,
                    progressShift,
                    progressMultiplier,
                    isoSkip);
            }
            // A cancelled pass may be incomplete, so the grid is left as it was.
            if (token.IsCancellationRequested)
                return;
            // Each bin's counter is replaced by the votes it received; its previous scores count
            // only through the votes it cast. Every bin the loop reaches votes at least for its
            // own key, so after a completed pass newPoll holds every key in _OCCKeys.
            ReplaceCounter(newPoll);
            // Keeps only the top nTopCharge scores, with zeros in the gaps between them, then
            // rescales to sum 100.
            if (nTopCharge > 0)
                TrimCounters(nTopCharge);
            NormalizeCounters();
        }

        /// <summary>
        /// Gets a dictionary of the winning charge states and their chargeProbabilities
        /// </summary>
        public Dictionary<Tuple<int, int>, KeyValuePair<int, double>> GetWinnerStats()
        {
            var winners = new Dictionary<Tuple<int, int>, KeyValuePair<int, double>>();
            foreach (var location in _OCC)
            {
                // TopN(1) leaves one slot whose start charge is the winner; ties go to the lower
                // charge because the ordering keeps index order.
                var theWinner = location.Value.TopN(1);
                var charge = theWinner.ArrayStartCharge;
                var chargeVotes = theWinner.ChargeStateArray[0];
                var totalVotes = _OCC[location.Key].ChargeStateArray.Sum();
                // Share of the bin's total: scores 50, 30, 20 give the top charge 0.5.
                var chargeProbability = chargeVotes / (double)totalVotes;
                winners[location.Key] = new KeyValuePair<int, double>(charge, chargeProbability);
            }
            return winners;
        }

        /// <summary>
        /// Each bin pushes votes to its neighbor bins in parallel, and the votes are collected per
        /// receiving bin in a ConcurrentDictionary. A vote is score × ion count × weight[|relZ|,
        /// |relIso|] and lands in the receiver's counter at the charge the neighbor relation
        /// implies: isotope neighbors receive the voting charge, charge neighbors the shifted
        /// charge.
        /// </summary>
        public IDictionary<Tuple<int, int>, Counter> RunUnifiedPoll(int nZNeighbors, int nIsoNeighbors,
        Tuple<int, int> keySmear,
        CancellationToken token,
        IProgress<double> progress, double progressShift, double progressMultiplier, bool isoSkip)
        {
            var Poll = new ConcurrentDictionary<Tuple<int, int>, Counter>();
            var count = 0;
            // Scores are on a 0..100 scale, so the default 0.6 becomes 60.
            var votethreshold100 = _parameters.GetParameter<double>(Parameters.VThreshold) * 100;
            Parallel.ForEach(
                _OCC,
                _po,
                (cell, state) =>
                {
                    var voteMultiplier = _VoteMultiplier[cell.Key];
                    Interlocked.Increment(ref count);
                    // Cancellation and progress are checked every 1000 bins; state.Break() ends
                    // the loop early and UpdateCounterByVote then discards the partial poll.
                    if (count % 1000 == 0)
                    {
                        if (token.IsCancellationRequested)
                            state.Break();
                        progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                    }
                    var startCharge = cell.Value.ArrayStartCharge;
                    var chargeProbabilities = cell.Value.ChargeStateArray;
                    var maxChargeProbability = chargeProbabilities.Max();
                    // A bin whose top score reaches the threshold votes only for its top charge;
                    // other bins vote for every charge in their counter. Example: scores 70, 20,
                    // 10 for charges 9..11 in a bin of 3 ions cast only charge-9 votes worth 210
                    // before weighting.
                    if (maxChargeProbability >= votethreshold100)
                    {
                        // Vote only with the most likely charge state
                        var maxIndex = CadmiumUtility.IndexOf(chargeProbabilities, maxChargeProbability);
                        var maxCharge = startCharge + maxIndex;
                        var chargeValue = maxChargeProbability * voteMultiplier;
                        var neighborKeys = GetNeighborKeys(cell.Key, maxCharge, nZNeighbors, nIsoNeighbors, keySmear, isoSkip);
                        foreach (var chargeNeighborKeys in neighborKeys)
                        {
                            var currentCharge = chargeNeighborKeys.Key;
                            foreach (var neighborKey in chargeNeighborKeys.Value)
                            {
                                var relIso = neighborKey.RelIso;
                                var relZ = neighborKey.RelZ;
                                var toadd = new Counter(
                                    chargeValue * _Vote2DMatrix[Math.Abs(relZ), Math.Abs(relIso)],
                                    currentCharge);
                                // Operator + merges the single-slot counter into the receiver's
                                // span, widening it as needed.
                                Poll.AddOrUpdate(
                                    neighborKey.Key,
                                    toadd,
                                    (key, currentCounter) =>
                                        currentCounter + toadd);
                            }
                        }
                    }
                    else
                    {
                        // Each charge votes separately, weighted by its own score, so low-scoring
                        // charges still spread some support.
                        for (var i = 0; i < chargeProbabilities.Length; i++)
                        {
                            var charge = startCharge + i;
                            var chargeValue = chargeProbabilities[i] * voteMultiplier;
                            var neighborKeys = GetNeighborKeys(cell.Key, charge, nZNeighbors, nIsoNeighbors, keySmear, isoSkip);
                            foreach (var chargeNeighborKeys in neighborKeys)
                            {
                                var currentCharge = chargeNeighborKeys.Key;
                                foreach (var neighborKey in chargeNeighborKeys.Value)
                                {
                                    var relIso = neighborKey.RelIso;
                                    var relZ = neighborKey.RelZ;
                                    var toadd = new Counter(
                                        chargeValue * _Vote2DMatrix[Math.Abs(relZ), Math.Abs(relIso)],
                                        currentCharge);
                                    Poll.AddOrUpdate(
                                        neighborKey.Key,
                                        toadd,
                                        (key, currentCounter) =>
                                            currentCounter + toadd);
                                }
                            }
                        }
                    }
                });
            progress?.Report(progressShift + progressMultiplier);
            return Poll;
        }

        /// <summary>
        /// Pull form of the vote: each bin scores its own charges from the neighbors' scores at the
        /// related charges, times its own score, ion count and weight, and only its own key
        /// receives the result. It always uses isotope skips, so _isoSkips must already be
        /// computed.
        /// </summary>
        public IDictionary<Tuple<int, int>, Counter> RunReverseUnifiedPoll(int nZNeighbors, int nIsoNeighbors,
        Tuple<int, int> keySmear,
        CancellationToken token,
        IProgress<double> progress, double progressShift, double progressMultiplier)
        {
            var Poll = new ConcurrentDictionary<Tuple<int, int>, Counter>();
            var count = 0;
            Parallel.ForEach(
                _OCC,
                _po,
                (cell, state) =>
                {
                    var voteMultiplier = _VoteMultiplier[cell.Key];
                    Interlocked.Increment(ref count);
                    if (count % 1000 == 0)
                    {
                        if (token.IsCancellationRequested)
                            state.Break();
                        progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                    }
                    var startCharge = cell.Value.ArrayStartCharge;
                    var chargeProbabilities = cell.Value.ChargeStateArray;
                    for (var chargeIndex = 0; chargeIndex < chargeProbabilities.Length; chargeIndex++)
                    {
                        var newVote = 0.0f;
                        var charge = startCharge + chargeIndex;
                        var chargeValue = chargeProbabilities[chargeIndex] * voteMultiplier;
                        var neighborKeys = GetNeighborKeys(cell.Key, charge, nZNeighbors, nIsoNeighbors, keySmear, isoSkip: true);
                        foreach (var chargeNeighborKeys in neighborKeys)
                        {
                            var currentCharge = chargeNeighborKeys.Key;
                            foreach (var neighborKey in chargeNeighborKeys.Value)
                            {
                                var relIso = neighborKey.RelIso;
                                var relZ = neighborKey.RelZ;
                                // Neighbor keys are filtered to existing bins, so this read does
                                // not insert entries into _OCC.
                                newVote += _OCC[neighborKey.Key].GetValue(currentCharge) * chargeValue * _Vote2DMatrix[Math.Abs(relZ), Math.Abs(relIso)];
                            }
                            var toadd = new Counter(
                                    newVote,
                                    charge);
                            Poll.AddOrUpdate(
                                cell.Key,
                                toadd,
                                (key, currentCounter) =>
                                    currentCounter + toadd);
                        }

                    }
                });
            return Poll;
        }

        /// <summary>
        /// For each bin, measures what fraction of its neighbors' support at its winning charge
        /// comes from positions where both the isotope and the charge offsets are even. The result
        /// is one single-slot counter per bin at the winning charge holding that fraction, which
        /// RemoveOutlierKeys then screens.
        /// </summary>
        public IDictionary<Tuple<int, int>, Counter> RunAlternatingVotes(
            int nZNeighbors,
            int nIsoNeighbors,
            Tuple<int, int> keySmear,
            CancellationToken token,
            IProgress<double> progress, double progressShift, double progressMultiplier)
        {
            var EvenPoll = new ConcurrentDictionary<Tuple<int, int>, Counter>();
            var count = 0;
            Parallel.ForEach(
                _OCC,
                _po,
                (cell, state) =>
                {
                    var voteMultiplier = _VoteMultiplier[cell.Key];
                    Interlocked.Increment(ref count);
                    if (count % 1000 == 0)
                    {
                        if (token.IsCancellationRequested)
                            state.Break();
                        progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                    }
                    var cellWinner = cell.Value.TopN(1);
                    var neighborVotes = 0.0f;
                    var startCharge = cellWinner.ArrayStartCharge;
                    // Starts at minus the bin's own weighted winner score. The bin appears among
                    // its own neighbors at offsets 0, 0, so this cancels its own contribution.
                    var winningChargeValue = -(cellWinner.ChargeStateArray[0] * voteMultiplier);
                    var evenNeighborVotes = 0.0f;
                    // The winning charge is the voting charge, without isotope skips.
                    var neighborKeys = GetNeighborKeys(cell.Key, startCharge, nZNeighbors, nIsoNeighbors, keySmear, isoSkip: false);
                    foreach (var chargeNeighborKeys in neighborKeys)
                    {
                        var currentCharge = chargeNeighborKeys.Key;
                        foreach (var neighborKey in chargeNeighborKeys.Value)
                        {
                            var relIso = neighborKey.RelIso;
                            var relZ = neighborKey.RelZ;
                            // Support is the neighbor's score at the related charge times its ion
                            // count, with no distance weight.
                            neighborVotes = _OCC[neighborKey.Key].GetValue(currentCharge) * _VoteMultiplier[neighborKey.Key];
                            // % on a negative odd offset gives −1, so odd offsets on either side
                            // are caught. Odd offsets go to evenNeighborVotes, both-even offsets
                            // to winningChargeValue.
                            if (relIso % 2 != 0 || relZ % 2 != 0)
                                evenNeighborVotes += neighborVotes;
                            else
                                winningChargeValue += neighborVotes;
                        }
                    }
                    // Example: both-even support 300 and odd support 100 give 300 / 400 = 0.75.
                    var summedVotes = winningChargeValue + evenNeighborVotes;
                    // A bin whose total is exactly zero gets no entry and so is never checked by
                    // RemoveOutlierKeys.
                    if (summedVotes != 0)
                    {
                        var toadd = new Counter(
                            winningChargeValue / summedVotes,
                            startCharge);
                        EvenPoll.AddOrUpdate(
                            cell.Key,
                            toadd,
                            (key, currentCounter) =>
                                currentCounter + toadd);
                    }
                });
            progress?.Report(progressShift + progressMultiplier);
            return EvenPoll;
        }

        /// <summary>
        /// Removes bins whose alternating-vote fraction lies more than alpha standard deviations
        /// from the mean of all fractions. With a mean of 0.6 and a deviation of 0.1, fractions
        /// within about 0.367..0.833 are kept.
        /// </summary>
        public void RemoveOutlierKeys(
            IDictionary<Tuple<int, int>, Counter> EvenPoll,
            CancellationToken token,
            IProgress<double> progress, double progressShift, double progressMultiplier, double alpha = 2.326)
        {
            // the alpha value corresponds to 98%
            var evenVotesValues = new List<double>(EvenPoll.Count);
            foreach (var newPoll in EvenPoll)
                evenVotesValues.Add(newPoll.Value.ChargeStateArray[0]);
            var (mean, sd) = MathNet.Numerics.Statistics.Statistics.MeanStandardDeviation(evenVotesValues);
            var downBounds = sd * -alpha + mean;
            var upperBounds = sd * alpha + mean;

            foreach (var loc in EvenPoll)
            {
                var newVotevalue = loc.Value.ChargeStateArray[0];
                if (newVotevalue > upperBounds || newVotevalue < downBounds)
                {
                    var rem = loc.Key;
                    _OCC.Remove(rem);
                    // Counts the removed bin's ions, not the bin.
                    _aggregator?.Increment(ThresholdEvent.RemovedAsPossibleDoubleIon, _VoteMultiplier[rem]);
                }
            }
            // Refreshes the key set so later neighbor lookups skip the removed bins.
            _OCCKeys = _OCC.Keys.ToHashSet();
        }

        /// <summary>
        /// Rescales each bin in _OCCKeys to sum 100.
        /// </summary>
        public void NormalizeCounters()
        {
            foreach (var key in _OCCKeys)
                _OCC[key].NormalizeCounter();
        }

        /// <summary>
        /// Replaces each counter by its top trimN slots (see Counter.TopN); trimN must be at least
        /// 1.
        /// </summary>
        public void TrimCounters(int trimN = 3)
        {
            foreach (var key in _OCCKeys)
            {
                var trimmedCounter = _OCC[key].TopN(trimN);
                _OCC[key] = trimmedCounter;
            }
        }

        /// <summary>
        /// Takes each current bin's counter from newPoll; a key missing from newPoll throws, and
        /// keys found only in newPoll are ignored.
        /// </summary>
        public void ReplaceCounter(IDictionary<Tuple<int, int>, Counter> newPoll)
        {
            foreach (var key in _OCCKeys)
                _OCC[key] = newPoll[key];
        }

        /// <summary>
        /// Swaps in a whole new grid and rebuilds the key set from it; _VoteMultiplier is not
        /// touched here.
        /// </summary>
        public void ReplaceCounter(DefaultDictionary<Tuple<int, int>, Counter> newPoll)
        {
            _OCC = newPoll;
            _OCCKeys = newPoll.Keys.ToHashSet();
        }

        /// <summary>
        /// Moves each bin to the key (lmz index, winning charge), merging bins that land on the
        /// same key by summing their counters and ion counts, then trims and normalizes. Afterwards
        /// the key's second half is the winning charge instead of the initial estimate.
        /// </summary>
        public void ReKeyOCCIntensityByWinner(Parameters parameters)
        {
            var nTopCharge = parameters.GetParameter<int>(nameof(Parameters.NTopChargeStates));
            var newOCC = new DefaultDictionary<Tuple<int, int>, Counter>();
            var newIntensity = new Dictionary<Tuple<int, int>, int>();
            foreach (var key in _OCCKeys)
            {
                var (lmzIndex, ZIndex) = key;
                var chargeProb = _OCC[key];
                var winner = chargeProb.TopN(1);
                var newKey = new Tuple<int, int>(lmzIndex, winner.ArrayStartCharge);
                // Counters are summed before normalizing, so each merged part adds its previous
                // total of 100.
                newOCC[newKey] += chargeProb;
                if (newIntensity.ContainsKey(newKey))
                    newIntensity[newKey] += _VoteMultiplier[key];
                else
                    newIntensity[newKey] = _VoteMultiplier[key]; ;
            }
            ReplaceCounter(newOCC);
            _VoteMultiplier = newIntensity;
            if (nTopCharge > 0)
                TrimCounters(nTopCharge);
            NormalizeCounters();
        }
        /// <summary>
        /// No charge smear here: only the isotope smear IWidth is applied when finding neighbors.
        /// </summary>
        public void FilterByAlternatingVoteOutliers(Parameters parameters,
            CancellationToken token,
            IProgress<double> progress,
            double progressShift,
            double progressMultiplier)
        {
            var nZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            var nIsoNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
            var keySmear = new Tuple<int, int>
                (parameters.GetParameter<int>(Parameters.IWidth), 0);
            var nTopCharge = parameters.GetParameter<int>(nameof(Parameters.NTopChargeStates));
            var EvenPoll = RunAlternatingVotes(nZNeighbors, nIsoNeighbors, keySmear,
                     token,
                     progress,
                     progressShift,
                     progressMultiplier);
            RemoveOutlierKeys(EvenPoll, token, progress, progressShift, progressMultiplier);
        }

        /// <summary>
        /// Drops bins with NeighborsThreshold or fewer counted neighbor keys. Each bin counts its
        /// own key, so the default threshold of 3 requires at least four counted keys, one of them
        /// its own.
        /// </summary>
        public void FilterIsolatedIons(Parameters parameters,
            CancellationToken token,
            IProgress<double> progress,
            double progressShift,
            double progressMultiplier)
        {
            var nZNeighbors = parameters.GetParameter<int>(Parameters.NumChargeNeighbors);
            var nIsoNeighbors = parameters.GetParameter<int>(Parameters.NumIsotopeNeighbors);
            var keySmear = new Tuple<int, int>(parameters.GetParameter<int>(Parameters.IWidth), 0);
            var minThreshold = parameters.GetParameter<int>(Parameters.NeighborsThreshold);
            var neighborCounts = AccumulateNeighbors(nZNeighbors, nIsoNeighbors, keySmear,
                     token,
                     progress,
                     progressShift,
                     progressMultiplier);
            ICollection<Tuple<int, int>> toRemove = new List<Tuple<int, int>>();
            // Collected first and removed afterwards, outside the enumeration.
            foreach (var (key, count) in neighborCounts)
                if (count <= minThreshold)
                    toRemove.Add(key);
            foreach (var key in toRemove)
            {
                _OCC.Remove(key);
                _aggregator?.Increment(ThresholdEvent.FailedNeighborThreshold, _VoteMultiplier[key]);
            }
            _OCCKeys = _OCC.Keys.ToHashSet();
        }

        /// <summary>
        /// Assigns charges to the ions and returns them.
        /// </summary>
        /// <returns>Charge calculated ions</returns>
        public IndexedLmzSingleIon[] AddChargesToCips()
        {
            var sortedOCCwinners = GetWinnerStats();
            foreach (var ion in _processedCips)
            {
                // Looks up the ion's original bin, so an ion whose bin was removed by any
                // threshold or filter falls to the else branch.
                var key = new Tuple<int, int>(ion.LMzIndex, ion.ZIndex);
                if (sortedOCCwinners.ContainsKey(key))
                {
                    var chargeStats = sortedOCCwinners[key];
                    ion.Charge = chargeStats.Key;
                    ion.ChargeScore = chargeStats.Value;
                }
                else
                {
                    ion.Charge = 0;
                    ion.ChargeScore = 0;
                }
            }
            return _processedCips;
        }

        /// <summary>
        /// Counts, per bin, the neighbor keys over all of its charge states whose related charge
        /// equals the bin's winning charge; smeared copies count separately. The bin's own key is
        /// among them when the loop reaches the winning charge, so each bin the loop reaches counts
        /// at least 1.
        /// </summary>
        private IDictionary<Tuple<int, int>, int> AccumulateNeighbors(int nZNeighbors, int nIsoNeighbors, Tuple<int, int> keySmear,
            CancellationToken token,
            IProgress<double> progress, double progressShift, double progressMultiplier)
        {
            var neighborCounts = new ConcurrentDictionary<Tuple<int, int>, int>();
            var count = 0;
            Parallel.ForEach(_OCC, _po, (cell, state) =>
            {
                if (token.IsCancellationRequested)
                    state.Break();
                var voteMultiplier = _VoteMultiplier[cell.Key];
                Interlocked.Increment(ref count);
                if (count % 1000 == 0)
                {
                    if (token.IsCancellationRequested)
                        state.Break();
                    progress?.Report(progressShift + progressMultiplier * count / _OCCKeys.Count);
                }
                var startCharge = cell.Value.ArrayStartCharge;
                var chargeProbabilities = cell.Value.ChargeStateArray;
                for (var chargeIndex = 0; chargeIndex < chargeProbabilities.Length; chargeIndex++)
                {
                    var charge = startCharge + chargeIndex;
                    var maxIsProb = chargeProbabilities[chargeIndex];
                    var isValue = maxIsProb * voteMultiplier;
                    var neighborKeys = GetNeighborKeys(cell.Key, charge, nZNeighbors, nIsoNeighbors, keySmear, isoSkip: false);
                    foreach (var chargeNeighborKeys in neighborKeys)
                    {
                        var currentCharge = chargeNeighborKeys.Key;
                        foreach (var neighborKey in chargeNeighborKeys.Value)
                        {
                            var relIso = neighborKey.RelIso;
                            var relZ = neighborKey.RelZ;
                            // TopN(1) is recomputed for every neighbor key; the winner does not
                            // change within the loop.
                            if (currentCharge == cell.Value.TopN(1).ArrayStartCharge)
                                neighborCounts.AddOrUpdate(key: cell.Key, addValue: 1,
                                    updateValueFactory: (key, count) => count + 1);
                        }
                    }
                }
            });
            progress?.Report(progressShift + progressMultiplier);
            return neighborCounts;
        }
        /// <summary>
        /// For each bin, finds how many isotope steps a charge-z series and a charge-(z+1) series
        /// starting at the bin's m/z stay within one bin of each other, using the key's initial
        /// charge as z.
        /// </summary>
        public IDictionary<Tuple<int, int>, int> CaclulateIsoSkips()
        {
            var skips = new Dictionary<Tuple<int, int>, int>();
            foreach (var keypair in _OCCKeys)
            {
                var (lmzIndex, ZIndex) = keypair;
                var mz = Math.Exp(_lMzIndexer.GetLmzFromIndex(lmzIndex));
                for (var i = 0; i < maxIsoSkips; i++)
                {
                    // Same offset rule as IsotopicNegiborhood.
                    var lmz1 = Math.Log(mz + i * mass_c_delta / ZIndex);
                    var lmz2 = Math.Log(mz + i * mass_c_delta / (ZIndex + 1));
                    // the skip is big enough so that the minimum of the next point
                    // is greater than the max of this point 
                    var minIndex1 = _lMzIndexer.GetIndex(lmz1);
                    var minIndex2 = _lMzIndexer.GetIndex(lmz2);
                    // The first isotope number whose two positions are two or more bins apart ends
                    // the search, and the skip is one less. Example at 1.5 ppm, m/z near 1000, z =
                    // 20: isotope 2 puts the positions about 3.2 bins apart, so the skip is at
                    // most 1. i = 0 never qualifies, so skips are at least 0; bins with no
                    // qualifying isotope below 50 get no entry.
                    if (minIndex1 >= minIndex2 + 2)
                    {
                        skips[keypair] = i - 1;
                        break;
                    }
                }
            }
            return skips;
        }
        /// <summary>
        /// Gets the Neighborkeys from the input Tuple Key/Index.
        /// Uses dictionaries of points to chargs.
        /// Returns points for isotopic positions for a given grid zero
        /// and the z neighbors
        /// </summary>
        public DefaultDictionary<int, List<NeighborKey>> GetNeighborKeys(
            Tuple<int, int> startKey,
            int startCharge,
            int nZNeighbors,
            int nIsoNeighbors,
            Tuple<int, int> keySmear,
            bool isoSkip,
            bool filtered = true)
        {
            var (lmzIndex, ZIndex) = startKey;
            var (shiftIso, shiftZ) = keySmear;
            var startLmz = _lMzIndexer.GetLmzFromIndex(lmzIndex);

            var isotopeLmzs = IsotopicNegiborhood.GetIsoNeghbors(
                startLmz,
                startCharge,
                nIsoNeighbors,
                nSkip: 0);
            // Built before the skip branch replaces isotopeLmzs, so charge neighbors always use
            // the unskipped isotope positions at the voting charge.
            var chargelmzs =
                _zneighborFinder.GetChargeRelatedlmz(isotopeLmzs, startCharge, nZNeighbors);
            var adjustedKeys = new DefaultDictionary<int, List<NeighborKey>>();
            if (isoSkip)
            {
                // if there is a charge related skip for the key use it.
                // Otherwise set the skip to 0
                if (_isoSkips.TryGetValue(startKey, out var isoSkip1))
                {
                    // Asks for nIsoNeighbors + skip isotopes with the first skip left out, giving
                    // the center plus isotopes skip+1..skip+nIsoNeighbors on each side.
                    isotopeLmzs = IsotopicNegiborhood.GetIsoNeghbors(
                        startLmz,
                        startCharge,
                        nIsoNeighbors + isoSkip1,
                        nSkip: isoSkip1);
                    // Offsets become −nIsoNeighbors..nIsoNeighbors, so weights depend on position
                    // beyond the skip, not on isotope number.
                    for (var i = 0; i < isotopeLmzs.Item2.Length; i++)
                        isotopeLmzs.Item2[i] = i - nIsoNeighbors;
                }
                else
                {
                    // No skip known: only the bin's own position.
                    isotopeLmzs = IsotopicNegiborhood.GetIsoNeghbors(
                        startLmz,
                        startCharge,
                        numberIsotopes: 0,
                        nSkip: 0);
                }
            }
            else
            {
                isotopeLmzs = IsotopicNegiborhood.GetIsoNeghbors(
                       startLmz,
                       startCharge,
                       nIsoNeighbors,
                       nSkip: 0);
            }

            // Isotope keys keep the bin's own ZIndex as their second coordinate.
            var isoKeys = new List<NeighborKey>();
            for (var i = 0; i < isotopeLmzs.Item1.Length; i++)
                isoKeys.Add(new NeighborKey
                {
                    Key = new Tuple<int, int>(
                        _lMzIndexer.GetIndex(isotopeLmzs.Item1[i]),
                        ZIndex),
                    RelIso = isotopeLmzs.Item2[i],
                    RelZ = 0
                });

            // Keys are grouped by the charge they vote for; isotope keys vote for startCharge.
            adjustedKeys[startCharge] = isoKeys;
            foreach (var chargeData in chargelmzs)
            {
                foreach (var cd in chargeData.Zlmzs)
                {
                    var charge = cd.Charge;
                    // Shifts the key's charge coordinate by the same amount as the charge, keeping
                    // the bin's offset between ZIndex and the voting charge.
                    var ChargeZZero = ZIndex + (charge - startCharge);
                    var lmZ = _lMzIndexer.GetIndex(cd.LMZ);
                    // Negative log m/z indices are skipped for charge neighbors; negative isotope
                    // indices are removed by the final filter when filtered is true.
                    if (lmZ >= 0)
                        adjustedKeys[charge].Add(new NeighborKey
                        {
                            Key = new Tuple<int, int>(
                                lmZ,
                                ChargeZZero),
                            RelIso = cd.relIso,
                            RelZ = cd.relZ
                        });
                }
            }

            // Charge smear: each key gains copies at ±1..shiftZ on the charge coordinate with the
            // same offsets and weight. The count is taken first so copies are not copied again;
            // with ZWidth 2 each key becomes 5.
            if (shiftZ > 0)
            {
                foreach (var chargeKey in adjustedKeys)
                {
                    var chargeKeyCount = chargeKey.Value.Count;
                    for (var i = 1; i <= shiftZ; i++)
                        for (var j = 0; j < chargeKeyCount; j++)
                        {
                            var chargeKeyToAdd = chargeKey.Value[j];
                            chargeKey.Value.Add(new NeighborKey
                            {
                                Key = new Tuple<int, int>(
                                    chargeKeyToAdd.Key.Item1,
                                    chargeKeyToAdd.Key.Item2 + i),
                                RelIso = chargeKeyToAdd.RelIso,
                                RelZ = chargeKeyToAdd.RelZ
                            });
                            chargeKey.Value.Add(new NeighborKey
                            {
                                Key = new Tuple<int, int>(
                                    chargeKeyToAdd.Key.Item1,
                                    chargeKeyToAdd.Key.Item2 - i),
                                RelIso = chargeKeyToAdd.RelIso,
                                RelZ = chargeKeyToAdd.RelZ
                            });
                        }
                }
            }

            // Isotope smear runs afterwards and copies the charge-smeared keys too; with IWidth 1
            // each of those 5 becomes 3, 15 keys per original. Lower copies are added only when
            // the index stays non-negative.
            if (shiftIso > 0)
            {
                foreach (var chargeKey in adjustedKeys)
                {
                    var chargeKeyCount = chargeKey.Value.Count;
                    for (var i = 1; i <= shiftIso; i++)
                        for (var j = 0; j < chargeKeyCount; j++)
                        {
                            var chargeKeyToAdd = chargeKey.Value[j];
                            chargeKey.Value.Add(new NeighborKey
                            {
                                Key = new Tuple<int, int>(
                                    chargeKeyToAdd.Key.Item1 + i,
                                    chargeKeyToAdd.Key.Item2),
                                RelIso = chargeKeyToAdd.RelIso,
                                RelZ = chargeKeyToAdd.RelZ

                            });

                            if (chargeKeyToAdd.Key.Item1 >= i)
                            {
                                chargeKey.Value.Add(new NeighborKey
                                {
                                    Key = new Tuple<int, int>(
                                        chargeKeyToAdd.Key.Item1 - i,
                                        chargeKeyToAdd.Key.Item2),
                                    RelIso = chargeKeyToAdd.RelIso,
                                    RelZ = chargeKeyToAdd.RelZ

                                });
                            }
                        }
                }
            }
            // Keeps only keys of existing bins, so votes never create bins.
            if (filtered)
                foreach (var chargeKeyKVP in adjustedKeys)
                    chargeKeyKVP.Value.RemoveAll(x => !_OCCKeys.Contains(x.Key));


            return adjustedKeys;
        }
    }

    /// <summary>
    /// Builds distance weights from a normal density, scaled so that offset 0 weighs 1.
    /// </summary>
    public class VoteWeights
    {
        /// <summary>
        /// Calculate weights for each charge based on a normal cdf.
        /// Calculate differently if you wish a normal or reflected distribution
        /// Reflection means that 2 is the same as 0 etc.
        /// </summary>
        public static float[] get1dWeights(int std, int truncate = 4, bool reflect = true)
        {
            var dist = new Normal(0, std);
            // Fixed length 100; entries beyond std·truncate stay 0, so offsets past that get no
            // vote.
            var weights = new float[100];
            if (reflect)
            {
                // Reflected mode sums each density with that of the next integer and divides by
                // the first such pair, so weights[0] is 1. With std 1, weights[1] = (0.24197 +
                // 0.05399) / (0.39894 + 0.24197) ≈ 0.462, and the last entry, at std·truncate = 4,
                // takes only its own density.
                var weightsum = (float)dist.Density(0) + (float)dist.Density(1);
                for (var i = 0; i < std * truncate + 1; i++)
                {
                    if (i == std * truncate)
                        weights[i] = (float)dist.Density(i) / weightsum; // only value of, but not the neighbor
                    else
                        weights[i] = ((float)dist.Density(i) + (float)dist.Density(i + 1)) / weightsum;

                }
                return weights;
            }
            else
            {
                // Plain mode scales the density by its peak: weights[i] = density(i) / density(0).
                var weightsum = (float)dist.Density(0);
                for (var i = 0; i < std * truncate + 1; i++)
                {
                    weights[i] = (float)dist.Density(i) / weightsum;
                }
                return weights;
            }
        }
        /// <summary>
        /// Creates a 2d weight to apply as vote weights for two coordinate space voting
        /// This function creates a weight matrix, where the value of the first dimension
        /// at the i,j indecies are the correct value for weighting the inputs.
        /// </summary>
        public static float[,] Create2dWeights(int wtStdZ = 2, int wtStdIso = 10)
        {
            var zVotes = get1dWeights(wtStdZ);
            var isoVotes = get1dWeights(wtStdIso);
            // Outer product of charge and isotope weights, indexed [|relZ|, |relIso|]. With the
            // defaults used here (charge std 1, isotope std 10, truncate 4), charge offsets beyond
            // 4 and isotope offsets beyond 40 weigh 0.
            var weightMatrix = new float[100, 100];
            for (var i = 0; i < zVotes.Length; i++)
                for (var j = 0; j < isoVotes.Length; j++)
                    weightMatrix[i, j] = zVotes[i] * isoVotes[j];
            return weightMatrix;
        }
    }
    /// <summary>
    /// Scores for consecutive charges: ChargeStateArray[k] belongs to charge ArrayStartCharge + k.
    /// A null array marks an empty counter.
    /// </summary>
    public class Counter
    {
        public float[] ChargeStateArray;
        public int ArrayStartCharge { get; set; }

        /// <summary>
        /// Leaves the array null; DefaultDictionary uses this as the empty value that operator +
        /// absorbs.
        /// </summary>
        public Counter() { }
        public Counter(float Value, int Z)
        {
            ChargeStateArray = new[] { Value };
            ArrayStartCharge = Z;
        }

        public Counter(float[] chargeStateArray, int arrayStartCharge)
        {
            ChargeStateArray = chargeStateArray;
            ArrayStartCharge = arrayStartCharge;
        }

        /// <summary>
        /// One vote of 1 for each charge in the ion's range.
        /// </summary>
        public Counter(IndexedLmzSingleIon singleIon)
        {
            ChargeStateArray = Enumerable.Repeat(1f, singleIon.ChargeRange.Length).ToArray();
            ArrayStartCharge = singleIon.ChargeRange[0];
        }

        /// <summary>
        /// Starts from this empty instance and sums; with no ions the array stays null.
        /// </summary>
        public Counter(IndexedLmzSingleIon[] singleIons)
        {
            var counter = this;
            foreach (var singleIon in singleIons)
                counter = counter + new Counter(singleIon);
            ArrayStartCharge = counter.ArrayStartCharge;
            ChargeStateArray = counter.ChargeStateArray;
        }

        /// <summary>
        /// Keeps the N highest scores at their own charges and zero-fills the gaps between the
        /// lowest and highest kept charge. Example: 10, 50, 5, 30 from charge 8 with N = 2 gives
        /// 50, 0, 30 from charge 9. Ties keep the lower charge. Returns null for an empty counter;
        /// N must be at least 1 and the array non-empty, since Min and Max throw on an empty
        /// selection.
        /// </summary>
        public Counter TopN(int N)
        {
            if (ChargeStateArray == null)
                return null;
            var TopChargeStates = ChargeStateArray.Select((x, i) => new KeyValuePair<float, int>(x, i))
                .OrderByDescending(x => x.Key).Take(N).ToArray();
            var startTrimmedCharge = TopChargeStates.Min(x => x.Value) + ArrayStartCharge;
            var trimmedChargeStateArray = new float[TopChargeStates.Max(x => x.Value) + ArrayStartCharge - startTrimmedCharge + 1];
            var TopChargeStatesOrdered = TopChargeStates.OrderBy(x => x.Value).ToArray();
            var offset = TopChargeStatesOrdered[0].Value;
            for (var i = 0; i < TopChargeStatesOrdered.Length; i++)
                trimmedChargeStateArray[TopChargeStatesOrdered[i].Value - offset] = TopChargeStatesOrdered[i].Key;
            return new Counter(trimmedChargeStateArray, startTrimmedCharge);
        }

        public void Add(IndexedLmzSingleIon[] singleIons)
        {
            var counter = this;
            foreach (var singleIon in singleIons)
                counter = counter + new Counter(singleIon);
            ArrayStartCharge = counter.ArrayStartCharge;
            ChargeStateArray = counter.ChargeStateArray;
        }

        /// <summary>
        /// In-place form of operator + for an integer array; the counter must already hold an
        /// array.
        /// </summary>
        private void updateArray(int[] newChargeStateArray, int newArrayStartCharge)
        {
            var ol = ChargeStateArray;
            var oAS = ArrayStartCharge;
            var nl = newChargeStateArray;
            var nAs = newArrayStartCharge;
            var newStart = nAs < oAS ? nAs : oAS;
            var nlength = nAs - newStart + nl.Length > oAS - newStart + ol.Length
                ? nAs - newStart + nl.Length
                : oAS - newStart + ol.Length;
            var outCSA = new float[nlength];
            for (var i = 0; i < ol.Length; i++)
                outCSA[i + oAS - newStart] += ol[i];
            for (var i = 0; i < nl.Length; i++)
                outCSA[i + nAs - newStart] += nl[i];
            ArrayStartCharge = newStart;
            ChargeStateArray = outCSA;
        }

        /// <summary>
        /// Adds one vote per charge in the ion's range; the counter must already hold an array.
        /// </summary>
        public void Add(IndexedLmzSingleIon singleIon)
        {
            var cs = Enumerable.Repeat(1, singleIon.ChargeRange.Length).ToArray();
            var AS = singleIon.ChargeRange[0];
            updateArray(cs, AS);
        }

        /// <summary>
        /// Scales the scores to sum 100; a counter summing to zero turns into NaN values.
        /// </summary>
        public void NormalizeCounter()
        {
            var factor = 100 / ChargeStateArray.Sum();
            var max = ChargeStateArray.Max();
            for (var i = 0; i < ChargeStateArray.Length; i++)
            {
                {
                    ChargeStateArray[i] = ChargeStateArray[i] * factor;
                }
            }
        }

        /// <summary>
        /// Charges outside the span read as 0.
        /// </summary>
        public float GetValue(int charge)
        {
            if (charge >= ArrayStartCharge && charge <= ArrayStartCharge + ChargeStateArray.Length - 1)
                return ChargeStateArray[charge - ArrayStartCharge];
            return 0;
        }

        /// <summary>
        /// Merges two counters over the union of their spans, summing shared charges and
        /// zero-filling gaps. Example: 1, 2 from charge 5 plus 3 from charge 8 gives 1, 2, 0, 3
        /// from charge 5. Only the left operand may be empty, and then b itself is returned, not a
        /// new counter.
        /// </summary>
        public static Counter operator +(Counter a, Counter b)
        {
            if (a.ChargeStateArray == null)
                return b;
            var al = a.ChargeStateArray;
            var aAS = a.ArrayStartCharge;
            var bl = b.ChargeStateArray;
            var bAS = b.ArrayStartCharge;
            var newStart = bAS < aAS ? bAS : aAS;
            var length = bAS - newStart + bl.Length > aAS - newStart + al.Length
                ? bAS - newStart + bl.Length
                : aAS - newStart + al.Length;
            var outCSA = new float[length];
            for (var i = 0; i < al.Length; i++)
                outCSA[i + aAS - newStart] += al[i];
            for (var i = 0; i < bl.Length; i++)
                outCSA[i + bAS - newStart] += bl[i];
            return new Counter(outCSA, newStart);
        }
    }

    /// <summary>
    /// Dictionary wrapper whose indexer inserts and returns new TValue() for a missing key, so +=
    /// works on absent keys, but any read of a missing key also adds it.
    /// </summary>
    public class DefaultDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
        where TValue : new()
    {
        private readonly IDictionary<TKey, TValue> _dictionary;

        public DefaultDictionary()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!_dictionary.TryGetValue(key, out value))
                {
                    var val = new TValue();
                    Add(key, val);
                    return val;
                }
                return value;
            }
            set
            {
                _dictionary[key] = value;
            }
        }

        /// <summary>
        /// Live key collection of the inner dictionary; copy it before removing keys during
        /// iteration.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Uses the indexer setter, so a duplicate key overwrites instead of throwing.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            this[key] = value;
        }

        public IEnumerable<TValue> GetValues()
        {
            foreach (var value in _dictionary.Values)
            {
                yield return value;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        /// <summary>
        /// Removing a missing key does nothing.
        /// </summary>
        public void Remove(TKey key)
        {
            _dictionary.Remove(key);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }
    }
    /// <summary>
    /// Parameter names for the assigner; the attributes supply display names and descriptions, and
    /// EnsureDefaultValues supplies the defaults.
    /// </summary>
    public class Parameters : ParametersBase
    {
        [CadmiumParameter(Name = "Minimum Charge",
            Description =
                "The minimum charge possible. This is usually set to 4-6, as STORI plot determination becomes more difficult at lower charges due to signal to noise. Used by the Z neighbor finder.",
            Type = typeof(int))]
        public static string MinCharge = nameof(MinCharge);

        [CadmiumParameter(Name = "Maximum Charge",
            Description = "The max charge possible. Used by the Z neighbor finder.",
            Type = typeof(int))]
        public static string MaxCharge = nameof(MaxCharge);

        [CadmiumParameter(Name = "Bin Size (ppm)",
            Description =
                "The size of bins in which ions are counted and vote together. Larger bins can lead to more cells being thrown away as they can become more ambiguous if they contain ions from different species. This can be beneficial if trying to observe the most abundant peaks and if one is not concerned with relative quantification.",
            Type = typeof(double),
            DecimalPlaces = 2)]
        public static string PPM = nameof(PPM);

        [CadmiumParameter(Name = "Minimum Ions In Bin",
            Description =
                "A cut off for bins. Bins with fewer than this number of ions are removed from the voting process.",
            Type = typeof(int))]
        public static string MinIonsInBin = nameof(MinIonsInBin);

        [CadmiumParameter(Name = "Number of Charge Neighbors",
            Description =
                "How many Charge neighbors to use in voting on a charge (the same isotope in an envelope, but +/- n charge states.",
            Type = typeof(int))]
        public static string NumChargeNeighbors = nameof(NumChargeNeighbors);

        [CadmiumParameter(Name = "Number of Isotope Neighbors",
            Description = "How many isotope neighbors to use when voting on a charge.",
            Type = typeof(int))]
        public static string NumIsotopeNeighbors = nameof(NumIsotopeNeighbors);

        [CadmiumParameter(Name = "Charge Smear",
            Description =
                "Determines the 'smear' in the charge axis when finding bins to vote on. (i.e. look at +/- n charges from each bin determined by NumIsotopeNeighbors).",
            Type = typeof(int))]
        public static string ZWidth = nameof(ZWidth);

        [CadmiumParameter(Name = "Isotope Smear",
            Description =
                "Determines the 'smear' in the isotope envelope when finding bins to vote on. (i.e. look at +/- n isotope neighbors from each bin determined by NumChargeNeighbors).",
            Type = typeof(int))]
        public static string IWidth = nameof(IWidth);

        [CadmiumParameter(Name = "Number of Top Charge States",
            Description =
                "Number of charge states kept after the votes are tallied for a bin (higher scores are kept).",
            Type = typeof(int))]
        public static string NTopChargeStates = nameof(NTopChargeStates);

        [CadmiumParameter(Name = "Number of Vote Rounds",
            Description =
                "The number of rounds of votes that the algorithm goes through. There are diminishing returns on more rounds, so there is a balance between rounds and processing time.",
            Type = typeof(int))]
        public static string NVoteRounds = nameof(NVoteRounds);

        [CadmiumParameter(Name = "Probability Cutoff",
            Description = "The minimum probability that the best charge state is the right answer.",
            Type = typeof(double),
            DecimalPlaces = 2)]
        public static string ProbabilityCutoff = nameof(ProbabilityCutoff);

        [CadmiumParameter(Name = "Minimum Initial Charge",
            Description =
                "The minimum initial charge an ion must have in order to be considered for voting.",
            Type = typeof(int))]
        public static string MinimumInitialCharge = nameof(MinimumInitialCharge);

        public static string MinSlope = nameof(MinSlope);
        public static string MaxSlope = nameof(MaxSlope);

        [CadmiumParameter(Name = "Number of Charge Rounds",
            Description = "How many rounds of voting on isotopic & charge neighbors (without isotope skipping).",
            Type = typeof(int))]
        public static string NChargeRounds = nameof(NChargeRounds);

        [CadmiumParameter(Name = "Neighbors Threshold",
            Description = "The minimum number of neighbors a bin should have.",
            Type = typeof(int))]
        public static string NeighborsThreshold = nameof(NeighborsThreshold);

        [CadmiumParameter(Name = "Double Ion Filter",
            Description = "Run the alternating voting for double ion filtering.",
            Type = typeof(bool))]
        public static string DoubleIonFilter = nameof(DoubleIonFilter);

        [CadmiumParameter(Name = "Isolated Ion Filter",
            Description = "Remove isolated ions, that don't pass the NeighborsThreshold.",
            Type = typeof(bool))]
        public static string IsolatedIonFilter = nameof(IsolatedIonFilter);

        [CadmiumParameter(Name = "Voting Threshold",
            Description = "The probability threshold for voting just with the most likely charge state.",
            Type = typeof(double),
            DecimalPlaces = 2)]
        public static string VThreshold = nameof(VThreshold);

        /// <summary>
        /// With these defaults TwoStageIterate runs 2 isotope-only rounds, 3 combined rounds and
        /// both filters, and votes use bins of 1.5 ppm.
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
            SetParameter(NumIsotopeNeighbors, 10);
            SetParameter(ZWidth, 2);
            SetParameter(IWidth, 1);
            SetParameter(NTopChargeStates, 3);
            SetParameter(NVoteRounds, 5);
            SetParameter(ProbabilityCutoff, .5);
            SetParameter(NChargeRounds, 3);
            SetParameter(NeighborsThreshold, 3);
            SetParameter(DoubleIonFilter, true);
            SetParameter(IsolatedIonFilter, true);
            SetParameter(VThreshold, .6);
        }
    }
}
