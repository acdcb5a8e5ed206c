/*
 * Assigns charges by grouping ions that lie close in m/z and finding one charge per group from
 * their slopes. Assign sorts a copy of the ions by m/z and collects runs whose m/z stays within
 * MzTolerance of the run's first ion. Once a run holds NumberOfAveragedIons ions, it drops slope
 * outliers around the median and gives each remaining ion the charge MultiSampleChargeFinder picks
 * for those slopes. AppendAndAssign resizes an m/z bin array kept between calls, sorts its input
 * and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TopDown.Cadmium.ChargeAssignment;

public class RollingCentralLimitChargeAssigner : IChargeAssigner, IRollingChargeAssigner
{
    private int _binCount;
    private MzBin[] _mzBins = [];

    public RollingCentralLimitChargeAssigner(Parameters parameters, MultiSampleChargeFinder chargeFinder)
    {
        NumberOfAveragedIons = parameters.GetParameter<int>(Parameters.NumberOfAveragedIons);
        MzTolerance = parameters.GetParameter<double>(Parameters.MzTolerance);
        ChargeFinder = chargeFinder;
        // A configured count of 0 means the charge finder supplies the group size.
        if (NumberOfAveragedIons == 0)
        {
            NumberOfAveragedIons = chargeFinder.FindRequiredNumberSamples();
        }
    }

    public int NumberOfAveragedIons { get; }
    public double MzTolerance { get; }
    public MultiSampleChargeFinder ChargeFinder { get; set; }

    public IEnumerable<IChargeDeltaIon> AppendAndAssign(ISingleIon[] cips, CancellationToken token = default,
        IProgress<double> progress = null)
    {
        var cipLen = cips.Length;
        // Grows the bins to the batch size when the batch is larger. Otherwise it doubles them
        // when the batch plus the bins in use would not fit.
        if (cipLen > _mzBins?.Length)
        {
            Array.Resize(ref _mzBins, cips.Length);
        }
        else if (cips.Length + _binCount > _mzBins.Length)
        {
            Array.Resize(ref _mzBins, _mzBins.Length * 2);
        }

        // Sorts the caller's array in place.
        Array.Sort(cips, (x, y) => x.Mz.CompareTo(y.Mz));
        var binIdx = 0;
        var cipIdx = 0;
        var tolerance = Tolerance.Create(MzTolerance, MassUnit.Da);
        var result = tolerance.IsWithinTolerance(cips[cipIdx].Mz, _mzBins[binIdx].Mz);
        if (result < 0)
        {
            binIdx++;
        }

        return null;
    }

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default,
        IProgress<double> progress = null)
    {
        var localSlopes = new List<double>();
        var count = 0;
        // Empty input yields null, not an empty list.
        if (cips.Count < 1)
        {
            return null;
        }

        // Sorting a copy leaves the caller's list in its own order.
        var cipsSorted = cips.ToArray();
        Array.Sort(cipsSorted, (x, y) => x.Mz.CompareTo(y.Mz));
        var mz = cipsSorted[0].Mz;
        var localCips = new List<ISingleIon>();
        var ions = new List<IChargeAssignedIon>(cipsSorted.Length);
        // Progress is reported about every 1% of the ions, and at every ion for inputs under 100.
        var progressAmt = Math.Max(1, cipsSorted.Length / 100);
        // Runs one step past the end. A group filled by the last ion is only processed at the top
        // of the next pass, and the i == Length check then stops the loop.
        for (var i = 0; i <= cipsSorted.Length; i++)
        {
            if (token.IsCancellationRequested)
            {
                return null;
            }

            // A full group is processed before the current ion is added. With NumberOfAveragedIons
            // 3 and ions at 500.0, 500.2 and 500.4 under tolerance 5, count reaches 3 at i = 2 and
            // the group is charged at i = 3.
            if (count % NumberOfAveragedIons == 0 && count != 0)
            {
                //1) Sort Slopes
                //2) Remove outliers
                //3) Do chargefinder

                var localCipsCount = localCips.Count();
                var orderedLocalCips = localCips.OrderBy(p => p.Slope);
                // Averages the two middle slopes. With 4 ions this uses sorted indices 2 and 1;
                // with an odd count both indices hit the same ion.
                var slopemed = (float)(orderedLocalCips.ElementAt(localCipsCount / 2).Slope +
                                       orderedLocalCips.ElementAt((localCipsCount - 1) / 2).Slope);
                slopemed /= 2;
                var localOutliers = new List<ISingleIon>();

                foreach (var localcsbcp in localCips)
                {
                    // Keeps slopes within a factor 1.3 of the median: median 1000 keeps 769.2 to
                    // 1300.
                    if (localcsbcp.Slope > slopemed * 1.3 || localcsbcp.Slope < slopemed / 1.3)
                    {
                        localOutliers.Add(localcsbcp);
                    }
                }

                foreach (var localcsbcp in localOutliers)
                {
                    localCips.Remove(localcsbcp);
                }

                localSlopes = new List<double>();
                foreach (var localcsbcp in localCips)
                {
                    localSlopes.Add(localcsbcp.Slope);
                }

                // If every slope fell outside the band, the group's ions get no charge.
                if (localSlopes.Count > 0)
                {
                    var charge = ChargeFinder.FindCharge(localSlopes).BestResult;
                    foreach (var localcsbcp in localCips)
                    {
                        ions.Add(new WrappingChargeAssignedIon(localcsbcp, charge.Charge, 1, 0));
                    }
                }
                localCips = new List<ISingleIon>();
                localSlopes = new List<double>();
                count = 0;
            }

            if (i == cipsSorted.Length)
            {
                break;
            }

            if (count == 0)
            {
                //Fetch Mz and House Ion
                mz = cipsSorted[i].Mz;
                // mz marks the group's first ion, and later ions join only while below mz +
                // MzTolerance, so one group spans less than MzTolerance.
                localCips.Add(cipsSorted[i]);
                localSlopes.Add(cipsSorted[i].Slope);
                count++;
            }
            else //Subsequent Ions
            {
                //If Mz is in bounds
                if (cipsSorted[i].Mz < mz + MzTolerance)
                {
                    localCips.Add(cipsSorted[i]);
                    localSlopes.Add(cipsSorted[i].Slope);
                    count++;
                }
                else
                {
                    //Fetch Mz and House Ion
                    mz = cipsSorted[i].Mz;
                    // An ion outside the window discards the unfinished group, and those ions get
                    // no charge. An unfinished group left when the loop ends is discarded too.
                    localCips = new List<ISingleIon> {cipsSorted[i]};
                    localSlopes = new List<double> {cipsSorted[i].Slope};
                    count = 1;
                }
            }

            if (progress != null)
            {
                if (i % progressAmt == 0)
                {
                    // Fraction of ions processed, from 0 to 1; a final 1.0 follows the loop.
                    progress.Report((double) i / cipsSorted.Length);
                }
            }
        }

        if (progress != null)
        {
            progress.Report(1.0);
        }

        return ions;
    }

    private struct MzBin
    {
        public double Mz { get; set; }
    }

    public class Parameters : ParametersBase
    {
        public static string NumberOfAveragedIons = "NumberOfAveragedIons";
        public static string MzTolerance = "MzTolerance";

        public override void EnsureDefaultValues()
        {
            // The default 0 leaves the group size to the charge finder; MzTolerance defaults to 5
            // m/z units.
            SetParameter(NumberOfAveragedIons, 0, false);
            SetParameter(MzTolerance, 5d, false);
        }
    }
}
