/*
 * Assigns a charge to each ion by collecting the slopes of its neighbours within an m/z window and
 * within 200000 slope units of its own slope, then asking the charge finder for the best charge.
 * The window half width comes from the resolution calculator at the ion's m/z when one is given.
 * Each scan stops at the first ion outside the m/z window, so it finds every neighbour only when
 * the list is ordered by m/z. Ions with fewer than three collected slopes get no result. Progress
 * goes to the background worker in the 50 to 100 range if one is given, and otherwise to the
 * console as whole percentages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TopDown.Cadmium;
using TopDown.Cadmium.Kernel;

namespace TopDown.Cadmium.ChargeAssignment
{
    public class MikesOtherChargeAssigner : IChargeAssigner
    {
        private IChargeFinder ChargeFinder { get; }

        private ResolutionBandwidthCalculator _rescalc;
        private double fixedWindowWidth;
        private BackgroundWorker _worker;
        private bool _slopeKDEMethod;
        /// <summary>
        /// The scans keep going while cnt &lt;= maxIons, so each direction can collect up to 101
        /// slopes.
        /// </summary>
        private int maxIons = 100;

        public MikesOtherChargeAssigner(IChargeFinder chargeFinder, ResolutionBandwidthCalculator rescalc, BackgroundWorker? worker = null)
        {
            ChargeFinder = chargeFinder;
            _rescalc = rescalc;
            _worker = worker;
        }

        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = new CancellationToken(), IProgress<double>? progress = null)
        {
            int oldProg = 0;
            List<IChargeAssignedIon> toCollect = new(cips.Count);
            for (var outerScopeCounter = 0; outerScopeCounter < cips.Count; outerScopeCounter++)
            {
                //Report progress
                if (_worker != null)
                {
                    // Maps progress into 50 to 100; for example, ion 100 of 200 gives 50 + 25 =
                    // 75, which is reported only when it exceeds the last value.
                    double wrap = 50 + (int)((double)outerScopeCounter / (double)cips.Count * (double)50);
                    if (wrap > oldProg)
                    {
                        oldProg = 50 + (int)((double)outerScopeCounter / (double)cips.Count * (double)50);
                        _worker.ReportProgress(oldProg);
                    }
                }
                else
                {
                    // Prints whole percentages, and only when the value goes up.
                    if ((int)((double)outerScopeCounter / (double)cips.Count * (double)100) > oldProg)
                    {
                        oldProg = (int)((double)outerScopeCounter / (double)cips.Count * (double)100);
                        Console.WriteLine(oldProg);
                    }
                }

                double winwid;
                if (_rescalc != null)
                {
                    // Used as the half width, so the window is Mz ± winwid.
                    winwid = _rescalc.GetTheoreticalWidth(cips[outerScopeCounter].Mz);
                }
                else
                {
                    winwid = fixedWindowWidth / 2;
                }

                double Start = cips[outerScopeCounter].Mz - winwid;
                double end = cips[outerScopeCounter].Mz + winwid;
                // Only neighbours whose slope lies strictly inside the ion's slope ± 200000 are
                // counted.
                double startSlope = cips[outerScopeCounter].Slope - 200000;
                double endSlope = cips[outerScopeCounter].Slope + 200000;

                var slope_holder = new List<double>();

                int up_inner_scopecounter = 1;
                int cnt = 0;
                // The last ion has no higher neighbours, so the upward scan starts only for
                // earlier ions, beginning at the next index.
                if (outerScopeCounter != cips.Count - 1)
                {
                    while (cips[outerScopeCounter + up_inner_scopecounter].Mz <= end && cnt <= maxIons)
                    {
                        if (startSlope < cips[outerScopeCounter + up_inner_scopecounter].Slope && cips[outerScopeCounter + up_inner_scopecounter].Slope < endSlope)
                        {
                            slope_holder.Add(cips[outerScopeCounter + up_inner_scopecounter].Slope);
                            cnt++;
                        }
                        // Stops at the end of the list, whether or not the window is exhausted.
                        if (outerScopeCounter + up_inner_scopecounter >= cips.Count - 1)
                        { break; }
                        up_inner_scopecounter++;
                    }
                }
                // The downward scan starts at offset 0, so the ion's own slope is counted when it
                // passes the slope test, which it always does.
                up_inner_scopecounter = 0;
                cnt = 0;

                while (cips[outerScopeCounter - up_inner_scopecounter].Mz >= Start && cnt <= maxIons)
                {
                    if (startSlope < cips[outerScopeCounter - up_inner_scopecounter].Slope && cips[outerScopeCounter - up_inner_scopecounter].Slope < endSlope)
                    {
                        slope_holder.Add(cips[outerScopeCounter - up_inner_scopecounter].Slope);
                        cnt++;
                    }

                    if ((outerScopeCounter - up_inner_scopecounter) == 0)
                    { break; }
                    up_inner_scopecounter++;
                }

                // At least three slopes are needed; otherwise this ion is left out of the result.
                if (slope_holder.Count > 2)
                {
                    if (slope_holder.Count() > 2)
                    {
                        toCollect.Add(new WrappingChargeAssignedIon(cips[outerScopeCounter], ChargeFinder.FindCharge(slope_holder).BestResult.Charge, 1, 0));
                    }
                }
            }
            return toCollect;
        }
    }
}
