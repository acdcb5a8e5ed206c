/*
 * Assigns each ion a charge from the slopes of ions near it in m/z, centring a window on each ion
 * in turn. Both classes expect cips sorted by ascending m/z, as each outward walk stops at the
 * first ion outside the window. SlidingChargeAssigner pools neighbour slopes within a fixed slope
 * range, drops outliers around the median and passes the list to MultiSampleChargeFinder.
 * SlidingChargeAssigner2 passes the mean slope and the count instead. Ions with too few neighbours
 * are left out, so the result can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using TopDown;
using TopDown.Cadmium.Kernel;
using Utility = TopDown.Tools.Utility;

namespace TopDown.Cadmium.ChargeAssignment;

public class SlidingChargeAssigner : IChargeAssigner
{
    private readonly MultiSampleChargeFinder ChargeFinder;
    private readonly ResolutionBandwidthCalculator _rescalc;

    private readonly double fixedWindowWidth;
    private readonly BackgroundWorker _worker;

    private readonly int maxIons = 10000;
    /// <summary>
    /// Takes the window from the resolution calculator; fixedWindowWidth stays 0.
    /// </summary>
    public SlidingChargeAssigner(MultiSampleChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc, BackgroundWorker worker = null)
    {
        ChargeFinder = chargeFinder;
        _rescalc = rescalc;
        _worker = worker;
    }
    /// <summary>
    /// Fixed full window width, halved at use; _rescalc stays null, which selects this width in
    /// Assign.
    /// </summary>
    public SlidingChargeAssigner(MultiSampleChargeFinder chargeFinder, double FixedWindowWidth, BackgroundWorker worker = null)
    {
        ChargeFinder = chargeFinder;
        fixedWindowWidth = FixedWindowWidth;
        _worker = worker;
    }

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default, IProgress<double> progress = null)
    {
        var scans = new List<double>();
        var loadingAmt = 50;
        var ions = new List<IChargeAssignedIon>(cips.Count);
        for (var i = 0; i < cips.Count; i++)
        {
            // Reports 50 to 100 percent, only when the whole-number value rises: with 200 ions, i
            // = 4 gives 51.
            if ((50 + (int)(((double)i/(double)cips.Count) * 50)) > loadingAmt)
            {
                if (this._worker!=null)
                {
                    loadingAmt = 50 + (int)(((double)i / (double)cips.Count) * 50);
                    this._worker.ReportProgress(loadingAmt);
                }
                else
                {
                    loadingAmt = 50 + (int)(((double)i / (double)cips.Count) * 50);
                    Console.WriteLine(loadingAmt);
                }
            }
            double windowWidth;
            if(_rescalc!=null)
            {
                // Five theoretical widths either side of the ion's m/z.
                windowWidth = _rescalc.GetTheoreticalWidth(cips[i].Mz)*5;
            }
            else
            {
                // Half the full width on each side: width 0.1 around 800.00 covers 799.95 to
                // 800.05.
                windowWidth = fixedWindowWidth/2;
            }
            double mzInf = cips[i].Mz - windowWidth;
            double mzSup = cips[i].Mz + windowWidth;

            // Neighbours count only when their slope lies within 100000 of this ion's slope.
            double rawInf = (cips[i].Slope - 100000);
            double rawSup = (cips[i].Slope + 100000);
            
            scans = new List<double>();
            var j = 1;
            var ionCount=0;

            // The last ion has nothing above it. The upward walk starts at i + 1 and breaks at the
            // end of the list.
            if (i != cips.Count - 1)
            {
                while (cips[i + j].Mz <= mzSup && ionCount <= this.maxIons)
                {
                    if (rawInf < cips[i + j].Slope && cips[i + j].Slope < rawSup)
                    {
                        scans.Add(cips[i + j].Slope);
                    }

                    if (i + j >= cips.Count-1) break;
                    j++;
                }                
            }

            // The downward walk starts at j = 0 and so includes the ion itself.
            j = 0;
            ionCount = 0;
            while (cips[i - j].Mz >= mzInf && ionCount <= this.maxIons)
            {
                if (rawInf < cips[i - j].Slope && cips[i - j].Slope < rawSup)
                {
                    scans.Add(cips[i - j].Slope);
                    ionCount++;
                }
                if (i - j == 0) break;
                j++;
            }

            // Needs at least three slopes both before and after outlier removal; otherwise the ion
            // gets no charge.
            if (scans.Count > 2)
            {
                scans.Sort();
                // Median of the sorted slopes, averaging the two middle values for an even count.
                var slopemed = (float)(scans.ElementAt(scans.Count / 2) + scans.ElementAt((scans.Count - 1) / 2));
                slopemed /= 2;
                var outliers = new List<double>();

                foreach (var scan in scans)
                {
                    if (scan > slopemed * 1.3 || scan < slopemed / 1.3)
                    {
                        outliers.Add(scan);
                    }
                }

                // List.Remove drops one equal value per call, and a repeated outlier value was
                // listed once per copy, so every copy goes.
                foreach (var outlier in outliers)
                {
                    scans.Remove(outlier);
                }

                if (scans.Count() > 2)
                {
                    ions.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(scans).BestResult.Charge, 1, 0));
                }
            }
        }

        return ions;
    }
    /// <summary>
    /// Averages neighbour slopes instead of passing them as a list; IonAverageCount bounds the
    /// steps taken each way.
    /// </summary>
    public class SlidingChargeAssigner2 : IChargeAssigner
    {
        private readonly MultiSampleChargeFinder ChargeFinder;
        private readonly ResolutionBandwidthCalculator _rescalc;

        private readonly double fixedWindowWidth;

        private readonly int maxIons;
        public SlidingChargeAssigner2(int IonAverageCount, MultiSampleChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc)
        {
            ChargeFinder = chargeFinder;
            _rescalc = rescalc;
            this.maxIons = IonAverageCount;
        }

        public SlidingChargeAssigner2(int IonAverageCount, MultiSampleChargeFinder chargeFinder, double FixedWindowWidth)
        {
            ChargeFinder = chargeFinder;
            fixedWindowWidth = FixedWindowWidth;
            this.maxIons = IonAverageCount;
        }
        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default, IProgress<double> progress = null)
        {
            var ions = new List<IChargeAssignedIon>(cips.Count);
            for (var i = 0; i < cips.Count; i++)
            {
                double windowWidth;
                if (_rescalc != null)
                {
                    // One theoretical width on each side here, not five.
                    windowWidth = _rescalc.GetTheoreticalWidth(cips[i].Mz);
                }
                else
                {
                    windowWidth = fixedWindowWidth / 2;
                }
                double mzInf = cips[i].Mz - windowWidth;
                double mzSup = cips[i].Mz + windowWidth;

                var rawslope = 0.0;

                var ionCount = 0;
                var j = 1;

                if (i != cips.Count - 1)
                {
                    // Up to maxIons ions above, with every slope counted and no range or outlier
                    // filter.
                    while (cips[i + j].Mz <= mzSup && j <= this.maxIons)
                    {
                        ionCount++;
                        rawslope += cips[i+j].Slope;
                        if (i + j >= cips.Count - 1) break;
                        j++;
                    }
                }

                j = 0;
                // Walks down from the ion itself for up to maxIons + 1 ions: with maxIons 2, j
                // runs 0, 1, 2.
                while (cips[i - j].Mz >= mzInf && j<= this.maxIons)
                {
                    ionCount++;
                    rawslope += cips[i - j].Slope;
                    if (i - j == 0) break;
                    j++;
                }

                // Requires at least two ions in the window; the finder gets their mean slope and
                // how many were averaged.
                if (ionCount > 1)
                {
                    ions.Add(new WrappingChargeAssignedIon(cips[i], ChargeFinder.FindCharge(rawslope / ionCount, ionCount).BestResult.Charge, 1, 0)); 
                }
            }

            return ions;
        }
    }
}
