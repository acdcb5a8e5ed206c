/*
 * Keeps a running kernel density estimate of ion m/z on a fixed grid and re-derives charges peak
 * by peak as batches arrive. Create builds the grid from MinMz to MaxMz at SampleRate spacing.
 * ChargeFinder must be set before the first AppendAndAssign. Each call adds the new ions' kernels
 * to the grid and caches each ion in its cell. Then, for each new ion, it gathers all cached ions
 * between the density minima either side, filters their slopes around the median and assigns the
 * charge found. Ions whose charge is new or changed since an earlier batch are returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Cadmium.Kernel;
using TopDown.Tools;
using Utility = TopDown.Tools.Utility;

namespace TopDown.Cadmium.ChargeAssignment;

public class RollingKdeChargeAssigner : IRollingChargeAssigner
{
    private static readonly Comparison<CachedIon> SlopeComparison = (x, y) =>
        x.Slope.CompareTo(y.Slope);
    private readonly ParallelOptions _po;
    private double[] _mzs;
    private double[] _intensities;
    /// <summary>
    /// One list per grid cell, made on first use, holding every ion appended there across all
    /// calls.
    /// </summary>
    private List<CachedIon>[] _cachedIons;
    /// <summary>
    /// Batch number stamped on ions added by the current call.
    /// </summary>
    private int _currentBatch = 0;
    /// <summary>
    /// Guards the cell lists and the shared ChargeAssignedIon objects against parallel iterations.
    /// </summary>
    private readonly object _ionLock = new();
    private RollingKdeChargeAssigner(IKernelFactory kernelFactory, ParallelOptions po)
    {
        KernelFactory = kernelFactory;
        _po = po;
    }
    public MultiSampleChargeFinder ChargeFinder { get; set; }
    public IKernelFactory KernelFactory { get; }
    public double SampleRate { get; private init; }
    public double Cutoff { get; private init; }
    public double MinMz { get; private init; }
    public double MaxMz { get; private init; }

    public static IRollingChargeAssigner Create(Parameters parameters, IKernelFactory kernelFactory, double minMz,
        double maxMz, ParallelOptions po)
    {
        var sampleRate = parameters.GetParameter<double>(Parameters.SampleRate);
        var @this = new RollingKdeChargeAssigner(kernelFactory, po)
        {
            SampleRate = sampleRate,
            Cutoff = parameters.GetParameter<double>(Parameters.Cutoff),
            MinMz = minMz,
            MaxMz = maxMz
        };
        // Grid points include both ends when the span divides evenly: 500 to 600 at 0.5 gives 201
        // points, with mzs[200] = 600.
        var len = (int) ((maxMz - minMz) / sampleRate) + 1;
        var mzs = new double[len];
        TaskUtility2.RunParallelOrSerialFor(0, len, po, i =>
        {
            var mz = minMz + (i * sampleRate);
            mzs[i] = mz;
        });
        @this._mzs = mzs;
        @this._intensities = new double[len];
        @this._cachedIons = new List<CachedIon>[len];
        return @this;
    }

    public IEnumerable<IChargeDeltaIon> AppendAndAssign(ISingleIon[] ions, CancellationToken token = default, IProgress<double> progress = null)
    {
        AddIonsToExistingKde(ions);
        var changedDeterminations = FindChangedIons(ions);
        // Raised only after the changed ions are found, so this batch's ions still match
        // _currentBatch while CalculateCharge runs.
        _currentBatch++;
        // One ion can be corrected from several new ions in the same peak. The set keeps each
        // charge object once, by reference, since ChargeDeltaIon does not override equality.
        return new HashSet<IChargeDeltaIon>(changedDeterminations.Select(x => x.ChargeAssignedIon));
    }

    private void AddIonsToExistingKde(ISingleIon[] ions)
    {
        var sampleRate = SampleRate;
        var cutoff = Cutoff;
        var minMz = MinMz;
        TaskUtility2.RunParallelOrSerialFor(0, ions.Length, _po, i =>
        {
            var kernel = KernelFactory.CreateKernelMz(ions[i].Mz);
            // Index of the grid point at or below the ion's m/z, by truncation.
            var index = (int) ((ions[i].Mz - minMz) / sampleRate);
            lock (_ionLock)
            {
                if (_cachedIons[index] == null)
                {
                    _cachedIons[index] = new List<CachedIon> { new(ions[i], _currentBatch) };
                }
                else
                {
                    _cachedIons[index].Add(new CachedIon(ions[i], _currentBatch));
                }
            }

            // Adds the kernel from the ion's cell downward, stopping at the first point whose
            // density is below Cutoff; points beyond it are not visited.
            for (var j = index; j >= 0; j--)
            {
                var v = kernel.Density(_mzs[j], 1);
                if (v < cutoff)
                {
                    break;
                }

                // Atomic because ions processed in parallel can add to the same grid point.
                Utility.AtomicDoubleAdd(ref _intensities[j], v);
            }

            // Same walk upward, starting one past the ion's cell so that cell is not added twice.
            for (var j = index + 1; j < _mzs.Length; j++)
            {
                var v = kernel.Density(_mzs[j], 1);
                if (v < cutoff)
                {
                    break;
                }

                Utility.AtomicDoubleAdd(ref _intensities[j], v);
            }
        });
    }

    /// <summary>
    /// For each new ion, finds the density peak it sits on and recomputes the charge of every
    /// cached ion in that peak.
    /// </summary>
    private IReadOnlyCollection<CachedIon> FindChangedIons(ISingleIon[] ions)
    {
        var sampleRate = SampleRate;
        var minMz = MinMz;
        var globalChanges = new ConcurrentBag<CachedIon>();
        TaskUtility2.RunParallelOrSerialFor(0, ions.Length, _po, i =>
        {
            var index = (int) ((ions[i].Mz - minMz) / sampleRate);
            // A fresh list per ion, so sorting it in CalculateCharge leaves the cell lists in
            // their order.
            var localIons = new List<CachedIon>();
            //walk down to the local kde minimum
            for (var j = index; j >= 1; j--)
            {
                // Collects cells downward and stops after a cell whose lower neighbour is denser,
                // i.e. a local minimum; j >= 1 keeps j - 1 in range.
                if (_cachedIons[j] != null)
                    localIons.AddRange(_cachedIons[j]);
                if (_intensities[j - 1] > _intensities[j])
                {
                    break;
                }
            }

            //keep going up until the next local minimum
            for (var j = index + 1; j < _mzs.Length - 1; j++)
            {
                // The upward walk stops at the next local minimum; j < length - 1 keeps j + 1 in
                // range.
                if (_cachedIons[j] != null)
                    localIons.AddRange(_cachedIons[j]);
                if (_intensities[j + 1] > _intensities[j])
                {
                    break;
                }
            }

            // null when the peak holds no cached ions or no slope passes the filter.
            var corrections = CalculateCharge(localIons);
            if (corrections != null)
            {
                foreach (var correction in corrections)
                {
                    globalChanges.Add(correction);
                }
            }
        });

        return globalChanges;
    }

    private IList<CachedIon> CalculateCharge(List<CachedIon> ions)
    {
        var count = ions.Count;
        if (count == 0)
        {
            return null;
        }

        // Sorting by slope lets the median be read by index; with 5 ions both indices are 2.
        ions.Sort(SlopeComparison);
        var slopemed = (ions[count / 2].Slope + ions[(count - 1) / 2].Slope) / 2.0;

        var localSlopes = new List<double>();
        var localCips = new List<CachedIon>();
        foreach (var localcsbcp in ions)
        {
            // Slopes outside a factor 1.3 of the median are skipped: median 2000 keeps about
            // 1538.5 to 2600.
            if (localcsbcp.Slope > slopemed * 1.3 || localcsbcp.Slope < slopemed / 1.3)
            {
                continue;
            }

            localSlopes.Add(localcsbcp.Slope);
            localCips.Add(localcsbcp);
        }

        if (localSlopes.Count > 0)
        {
            var charge = ChargeFinder.FindCharge(localSlopes).BestResult;
            var correctedCips = new List<CachedIon>();
            // Overlapping peaks let several parallel iterations reach the same ions, so their
            // charge objects are changed under the lock.
            lock (_ionLock)
            {
            foreach (var ion in localCips)
            {
                if (ion.ChargeAssignedIon != null)
                {
                    if (ion.BatchNumber == _currentBatch)
                    {
                        // Ions of the current batch only get their assigned charge updated; no delta is recorded.
                        ion.ChargeAssignedIon.Charge = charge.Charge;
                    }
                    else if (ion.ChargeAssignedIon.Charge != charge.Charge)
                    {
                        // An ion charged in an earlier batch keeps its old charge in
                        // PreviousCharge and is reported.
                        ion.ChargeAssignedIon.UpdateCharge(charge.Charge);
                        correctedCips.Add(ion);
                    }
                }
                else
                {
                    // First assignment for this ion; it is reported with no previous charge.
                    ion.ChargeAssignedIon = new ChargeDeltaIon(ion.Ion, charge.Charge);
                    correctedCips.Add(ion);
                }
            }
            }
            return correctedCips;
        }
        return null;
    }
    /// <summary>
    /// Pairs an ion with the batch that added it and with its charge object, which is created once
    /// and then updated in place.
    /// </summary>
    private class CachedIon
    {
        public CachedIon(ISingleIon ion, int batchNumber)
        {
            Ion = ion;
            BatchNumber = batchNumber;
        }

        public ISingleIon Ion { get; }
        public int BatchNumber { get; }
        public ChargeDeltaIon ChargeAssignedIon { get; set; }
        public double Slope => Ion.Slope;
    }

    private class ChargeDeltaIon : IChargeDeltaIon
    {
        public ChargeDeltaIon(ISingleIon ion, int charge)
        {
            Ion = ion;
            Charge = charge;
        }
        public ISingleIon Ion { get; }
        /// <summary>
        /// Keeps the old charge before replacing it, so callers can see what changed.
        /// </summary>
        public void UpdateCharge(int newCharge)
        {
            PreviousCharge = Charge;
            Charge = newCharge;
        }
        public int? PreviousCharge { get; set; }
        public int Charge { get; set; }
        public double ChargeScore => 0;//Does not apply.
        public double MzIntensity => 1;
        public double MassIntensity => 1;
        public int ScanNumber => Ion.ScanNumber;
        public int IonNumber => Ion.IonNumber;
        public double Mz => Ion.Mz;
        public double Slope => Ion.Slope;
        public double? TimeOfBirth => Ion.TimeOfBirth;
        public double? TimeOfDeath => Ion.TimeOfDeath;
        public double? RSquared => Ion.RSquared;
        public int StoriGroupId => Ion.StoriGroupId;
        public bool IsMultiIonProduct => Ion.IsMultiIonProduct;
        public double InverseInjectionTimeSeconds => Ion.InverseInjectionTimeSeconds;
        public double? FrequencyCorrectionMzDistance => Ion.FrequencyCorrectionMzDistance;
    }

    public class Parameters : ParametersBase
    {
        public static string SampleRate = "SampleRate";
        public static string Cutoff = "Cutoff";
        public override void EnsureDefaultValues()
        {
            // SampleRate is the grid spacing in m/z; Cutoff is the lowest kernel density still
            // added to a grid point.
            SetParameter(SampleRate, 0.020, false);
            SetParameter(Cutoff, 0.01, false);
        }
    }
}
