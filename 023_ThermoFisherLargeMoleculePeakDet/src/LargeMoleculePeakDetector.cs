/*
 * Detects peaks in a signal of intensity over retention time and then groups overlapping peaks
 * into merged peaks for large molecules. DetectPeaksInSignal drives the sequence: optional
 * Gaussian smoothing, detection by PPD with or without baseline correction, and a height cutoff
 * relative to the median peak. It then clusters, merges and trims boundaries, using either the
 * newer routines or the PD20 routines as chosen by UseNewTrimOverlapScheme. Clustering models each
 * peak as a Gaussian built from its apex time, height and fitted width, and joins neighbours when
 * the summed profile shows no dip between them. Cluster membership passes between stages as two
 * parallel index lists, one entry per peak and one per cluster, which must stay aligned with the
 * peak list. An optional second pass reclusters a saved copy with fixed width factors of 1.1 and
 * adds back peaks that no main peak covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.PeakDetect;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;


namespace ThermoFisher.LargeMoleculePeakDetectors
{
    /// <summary>
    /// Holds the tuning options as public properties. DetectPeaksInSignal reads them and, when
    /// DoAutoSmoothing or DoAutoPeakIntensity is set, writes computed values back into
    /// SmoothingPoints, SmoothRepeat, DoSmoothing and RelativePeakIntensity, so an instance's
    /// settings change after each call.
    /// </summary>
    public class LargeMoleculePeakDetector
    {

        #region Configuration Variables

        public bool DoAutoSmoothing { get; set; }       // Choose smoothing parameters from the number of data points
        public bool DoSmoothing { get; set; }       // Smooth with either provided or internally set parameters
        public int SmoothingPoints { get; set; }       // Number of smoothing points
        public int SmoothRepeat { get; set; }       // Number of smoothing passes
        public double RelativePeakIntensity { get; set; } // Peak cutoff for detection, as a percentage of the median peak height
        public bool DoLargeMoleculePeakMerge { get; set; }   // Merge intersecting protein peaks

        /// <summary>
        /// Chooses the newer clustering and trimming routines when true and the PD20 routines when
        /// false; the second pass also runs only when this and DoSecondPass are both true.
        /// </summary>
        public bool UseNewTrimOverlapScheme { get; set; }
        /// <summary>
        /// Handed to the peak detector through SetSignalToNoiseLimit before any detection runs.
        /// </summary>
        public double SNLimit { get; set; }
        /// <summary>
        /// When true, each detection computes a cutoff from the detected peak heights and stores it
        /// into RelativePeakIntensity, replacing whatever value was set.
        /// </summary>
        public bool DoAutoPeakIntensity { get; set; }
        public double MinorWidth { get; set; }
        /// <summary>
        /// Given as a percentage and divided by 100 during clustering: a later peak whose height is
        /// under this fraction of the earlier peak's Gaussian tail at that time is treated as a
        /// minor peak and removed.
        /// </summary>
        public double MinorPercent { get; set; }
        /// <summary>
        /// Compared against each peak's width as used in the minor-peak pass; a peak narrower than
        /// this is also removed when its height is below NarrowPercent of the tail.
        /// </summary>
        public double NarrowWidth { get; set; }
        /// <summary>
        /// Percentage, divided by 100, used together with NarrowWidth; 50 means a narrow peak under
        /// half of the tail height counts as minor.
        /// </summary>
        public double NarrowPercent { get; set; }
        /// <summary>
        /// Exponent applied to apex heights before the newer clustering compares them; 0.5 turns
        /// heights 400 and 100 into 20 and 10, shrinking the ratio between tall and short peaks
        /// from 4 to 2.
        /// </summary>
        public double ScalePower { get; set; }
        /// <summary>
        /// Multiplies every peak width in the newer clustering, so larger values let peaks farther
        /// apart be joined.
        /// </summary>
        public double ScaleWidth { get; set; }
        /// <summary>
        /// Further multiplies both widths while the newer clustering walks towards later peaks; the
        /// walk towards earlier peaks uses the plain scaled widths.
        /// </summary>
        public double ScaleAsymmetry { get; set; }



        public bool DoBaselineSubtraction { get; set; }  // Baseline corrections are done if true
        //Option to disable Baseline Subtraction
        public bool UseSlideFactor { get; set; }
        /// <summary>
        /// Passed to the peak detector, and when the intensity cutoff is computed automatically it
        /// halves that cutoff, so more small peaks survive.
        /// </summary>
        public bool BiasToProtein { get; set; }
        /// <summary>
        /// This and UseFullMerge are passed through unchanged to the peak detector; this class does
        /// no further work with them.
        /// </summary>
        public bool MergeOverlappingPeaks { get; set; }
        public bool UseFullMerge { get; set; }


        /// <summary>
        /// Has effect only together with UseNewTrimOverlapScheme. Then a copy of the detected
        /// peaks, taken before the height cutoff, is clustered again with fixed width factors of
        /// 1.1, and peaks from that copy that no main peak covers are added to the result.
        /// </summary>
        public bool DoSecondPass { get; set; }

        /// <summary>
        /// Limits how far the left boundary of a merged peak may lie before its apex, in peak widths.
        /// A value of zero or less disables the restriction.
        /// </summary>
        public double WidthRatio { get; set; }
        /// <summary>
        /// Maximum number of peaks to detect, passed on to the peak detector.
        /// </summary>
        public int MaximumNumberOfPeaksToDetect { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Construct large protein detector with the default options for light protein
        /// </summary>
        public LargeMoleculePeakDetector()
        {
            // With auto smoothing on, the smoothing values set below are replaced at each call
            // according to the number of signal points.
            this.DoAutoSmoothing = true;

            this.DoSmoothing = true;
            this.SmoothingPoints = 6;
            this.SmoothRepeat = 4;

            // Large molecule peak merge
            this.DoLargeMoleculePeakMerge = true;
            this.UseNewTrimOverlapScheme = true;

            // RelativePeakIntensity is left at 0 here. That only matters if DoAutoPeakIntensity is
            // switched off: a 0 percent cutoff then removes only peaks whose height above baseline
            // is 0 or less.
            this.SNLimit = 0.5;

            // Peak finding
            this.DoAutoPeakIntensity = true;
            // The percent values below are divided by 100 when used, so 5.0 and 50.0 become the
            // fractions 0.05 and 0.5.
            this.MinorWidth = 0.15;     // M=0.15
            this.MinorPercent = 5.0;    // m=5.0
            this.NarrowWidth = 0.10;    // N=0.1
            this.NarrowPercent = 50.0;    // n=50
            this.ScalePower = 0.5;        // S=0.5
            // While walking towards later peaks the two 1.4 factors compound, so a width there is
            // 1.4 × 1.4 = 1.96 times the fitted width.
            this.ScaleWidth = 1.4;        // W=1.4
            this.ScaleAsymmetry = 1.4;        // A=1.4

            // Peak properties
            this.DoBaselineSubtraction = true;

            // These four values go straight to the peak detector.
            this.UseSlideFactor = true;
            this.BiasToProtein = true;
            this.MergeOverlappingPeaks = false;
            this.UseFullMerge = false;

            this.DoSecondPass = false;      // Do a second pass to merge sharp peaks
            this.WidthRatio = 0.7;            // For decreasing leading edge
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the detected peaks sorted by apex retention time, as merged clusters unless
        /// DoLargeMoleculePeakMerge is false; a null signal gives null.
        /// </summary>
        public ItemCollection<Peak> DetectPeaksInSignal(Signal signal)
        {
            if (signal == null)
            {
                return null;
            }

            // Determine smoothing parameters
            if (this.DoAutoSmoothing)
            {
                // Auto smoothing forces smoothing on even if DoSmoothing was set false, and the
                // value stays true on the instance afterwards.
                this.DoSmoothing = true;
                // The point count picks the smoothing strength: up to 500 points gives 3 points
                // and 1 pass, 501 to 1500 gives 4 and 2, 1501 to 4000 gives 5 and 3, and more
                // gives 6 and 4; for example, 1200 points get 4 smoothing points with 2 passes.
                int nPoints = signal.GetIntensity().Length;
                if (nPoints <= 500)
                {
                    this.SmoothingPoints = 3;
                    this.SmoothRepeat = 1;
                }
                else if (nPoints <= 1500)
                {
                    this.SmoothingPoints = 4;
                    this.SmoothRepeat = 2;
                }
                else if (nPoints <= 4000)
                {
                    this.SmoothingPoints = 5;
                    this.SmoothRepeat = 3;
                }
                else
                {
                    this.SmoothingPoints = 6;
                    this.SmoothRepeat = 4;
                }
            }

            // Do smoothing
            // Smoothing
            if (this.DoSmoothing && this.SmoothingPoints > 0 && this.SmoothRepeat > 0)
            {
                // Intensities are read again here because the earlier read only happens under auto
                // smoothing.
                double[] intensities = signal.GetIntensity();
                SmoothingSettings s = new SmoothingSettings();
                s.SmoothingPoints = this.SmoothingPoints;
                s.SmoothRepeat = this.SmoothRepeat;
                s.SmoothMethod = SmoothMethod.Gaussian;
                intensities = Smoother.Smooth(s, intensities);
                // A new signal pairs the original retention times with the smoothed intensities,
                // so detection below sees smoothed values at unchanged times.
                signal = Signal.FromTimeAndIntensity(signal.GetTime(), intensities);
            }

            // Peak detect.
            PPD ppd = new PPD();
            // The detector is configured entirely from this instance's properties;
            // MaximumNumberOfPeaksToDetect is passed as is, including its default of 0 when never
            // set.
            ppd.BiasToProtein = this.BiasToProtein;
            ppd.MaximumNumberOfPeaksToDetect = this.MaximumNumberOfPeaksToDetect;
            ppd.MergeOverlappingPeaks = this.MergeOverlappingPeaks;
            ppd.UseFullMerge = this.UseFullMerge;
            ppd.UseSlideFactor = this.UseSlideFactor;

            ppd.SetSignalToNoiseLimit(this.SNLimit);
            // Baseline subtraction using Integrator
            ItemCollection<Peak> peaks;
            // With baseline subtraction off, the detector's variant without baseline correction is
            // used; either way the result is a collection of Peak objects whose apex, boundaries
            // and fitted parameters are read later.
            if (this.DoBaselineSubtraction)
            {
                peaks = ppd.DetectPeaks(signal);
            }
            else
            {
                peaks = ppd.DetectPeaksWithoutBaselineCorrection(signal);
            }

            // Large-molecule peak identification and merge
            // Identify peaks called by PeakDetect that are not really meant to be separate peaks
            ItemCollection<Peak> savedPeaks = new ItemCollection<Peak>();
            // Records whether the second pass will run, so the saved copy is used only when it was
            // actually taken.
            bool doSaveNopes = false;
            if (this.UseNewTrimOverlapScheme && this.DoSecondPass)
            {
                // The copy is taken before the height cutoff and before any merging, because both
                // later steps remove or absorb peaks from the main list.
                savedPeaks = (ItemCollection<Peak>)peaks.Clone();
                doSaveNopes = true;
            }

            // The cutoff works on a local copy; with auto intensity the computed percentage is
            // written back, so the second pass below reuses the same percentage.
            double sRelativePeakIntensity = this.RelativePeakIntensity;
            this.ApplyRelativePeakIntensity(this.DoAutoPeakIntensity, ref sRelativePeakIntensity, ref peaks);
            if (this.DoAutoPeakIntensity)
            {
                this.RelativePeakIntensity = sRelativePeakIntensity;
            }
            // ApplyRelativePeakIntensity leaves the peaks sorted by height when it had more than
            // one, so they are put back in retention-time order; the clustering steps walk
            // neighbours by index and rely on that order.
            peaks.Sort( (Peak p1, Peak p2) => { return p1.Apex.RetentionTime.CompareTo(p2.Apex.RetentionTime); });

            // Do merging if requested
            if (!this.DoLargeMoleculePeakMerge)
            {
                // Without merging, the filtered peaks are returned with no clustering or trimming.
                return peaks;
            }

            // These lists are produced by the chosen Identify routine and consumed by
            // MergePeaksInClusters, which expects them indexed against the peaks list as it stands
            // after the minor-peak removal.
            List<int> iCluster;
            List<int> iBiggestExample;
            if (this.UseNewTrimOverlapScheme)
            {
                // Newer scheme: heights are raised to ScalePower and widths scaled before
                // clustering, and minor peaks are removed from peaks in place first.
                IdentifyPeaksInClusters(peaks, this.ScalePower, this.ScaleWidth, this.ScaleAsymmetry, this.MinorPercent, this.NarrowWidth, this.NarrowPercent, out iCluster, out iBiggestExample);
            }
            else
            {
                // The PD20 scheme is called with its width tweak off, so it uses raw heights and
                // the fitted widths with a factor of 2.0 for asymmetric fits.
                IdentifyPeaksInClustersPD20(peaks, false, this.MinorPercent, this.NarrowWidth, this.NarrowPercent, out iCluster, out iBiggestExample);
            }
            // Merging moves every non-example member of a cluster into its example's MergePeaks
            // and removes it from peaks, so afterwards peaks holds one entry per cluster plus the
            // unclustered peaks.
            MergePeaksInClusters(iCluster, iBiggestExample, ref peaks);
            if (this.UseNewTrimOverlapScheme)
            {
                // Trimming needs the list in time order, which merging keeps because it only
                // removes entries.
                TrimMergedPeakOverlaps(ref peaks, this.WidthRatio);
            }
            else
            {
                TrimMergedPeakOverlapsPD20(ref peaks);
            }

            // The second pass runs after the main list is already merged and trimmed; its output
            // is used only to add peaks to that list and adjust boundaries.
            if (doSaveNopes)
            {
                double sRelativeIntensityNope = this.RelativePeakIntensity;
                // The saved copy gets the same percentage without recomputing it; its own median
                // then sets the threshold.
                this.ApplyRelativePeakIntensity(false, ref sRelativeIntensityNope, ref savedPeaks);
                savedPeaks.Sort( (Peak p1, Peak p2) => { return p1.Apex.RetentionTime.CompareTo(p2.Apex.RetentionTime); });


                // Reclusters the saved copy with width and asymmetry factors fixed at 1.1 instead
                // of ScaleWidth and ScaleAsymmetry; with the defaults of 1.4 this gives smaller
                // reaches, so the copy can keep apart peaks that the main pass joined.
                IdentifyPeaksInClusters(savedPeaks, this.ScalePower, 1.1, 1.1, this.MinorPercent, this.NarrowWidth, this.NarrowPercent, out iCluster, out iBiggestExample);
                MergePeaksInClusters(iCluster, iBiggestExample, ref savedPeaks);
                TrimMergedPeakOverlaps(ref savedPeaks, this.WidthRatio);

                // Adds saved peaks that neither match a main apex nor lie inside a main peak of at
                // least a tenth of the tallest height, then settles the boundaries between
                // neighbours.
                PruneAndMergeLesserPeaks(savedPeaks, ref peaks);
                // A final trim without left-boundary restriction, since this overload passes a
                // width ratio of 0.
                TrimMergedPeakOverlaps(ref peaks);
            }

            return peaks;
        }

        /// <summary>
        /// Removes peaks whose height above baseline is at or below a percentage of the median peak
        /// height. When doAutoPeakIntensityLocal is true the percentage is computed from the
        /// heights and returned through sRelativePeakIntensity; otherwise the value passed in is
        /// used. The list is reordered in place.
        /// </summary>
        public void ApplyRelativePeakIntensity(bool doAutoPeakIntensityLocal, ref double sRelativePeakIntensity, ref ItemCollection<Peak> peaks)
        {
            // Apply Relative Peak Intensity
            peaks.Sort( (Peak p1, Peak p2) => { return p1.Apex.RetentionTime.CompareTo(p2.Apex.RetentionTime); });
            // Starts below any real height so the first peak sets the maximum; with an empty list
            // it stays -1.
            double max = -1;
            double median = 0;
            double minor = 0;
            for (int i = 0; i < peaks.Count; i++)
            {
                if (peaks[i].Apex.HeightAboveBaseline > max)
                {
                    max = peaks[i].Apex.HeightAboveBaseline;
                }
            }
            if (peaks.Count > 1) // Get the median and "minor" values so that we can determine how many small cruft/noise peaks are overlapping.
            {
                peaks.Sort( (Peak p1, Peak p2) => { return p1.Apex.HeightAboveBaseline.CompareTo(p2.Apex.HeightAboveBaseline); });
                // Heights are sorted ascending, so index Count/2 is the middle height for odd
                // counts and the upper of the two middle heights for even counts; for example, 4
                // peaks read index 2.
                median = peaks[peaks.Count / 2].Apex.HeightAboveBaseline;
                // nMinor picks the k-th tallest height, with k = Count/4 held between 12 and 25,
                // or the smallest height when there are no more than k peaks: 10 peaks give index
                // 0, 40 peaks give 40 - 12 = 28, and 100 peaks give 100 - 25 = 75.
                int nMinor = Math.Max(0, peaks.Count - Math.Min(25, Math.Max(12, peaks.Count / 4)));
                minor = peaks[nMinor].Apex.HeightAboveBaseline;
            }
            // The auto percentage grows with the ratio of that k-th tallest height to the tallest
            // height and never drops below 100. A ratio of 0.01 gives 55.83 + 58.836 = 114.666,
            // while a list of one or no peaks has minor 0 and gives 100.
            double sRelativePeakIntensityMod = Math.Max(100, 55.83 + 5883.6 * minor / max);
            if (doAutoPeakIntensityLocal)
            {
                // Rounded to two decimals, so 114.666 becomes 114.67; BiasToProtein then halves it
                // to 57.335.
                sRelativePeakIntensity = (Math.Round(100 * sRelativePeakIntensityMod) / 100);
                if (this.BiasToProtein)
                {
                    sRelativePeakIntensity = 0.5 * sRelativePeakIntensity;
                }
            }
            // With 114.67 and a median height of 2000 the threshold is 2293.4. With fewer than two
            // peaks the median stays 0, so only non-positive heights are removed.
            double threshold = sRelativePeakIntensity * median / 100.0;
            int i2z = 0;
            // The index advances only when a peak is kept, so removing at the current index does
            // not skip the next peak.
            while (i2z < peaks.Count)
            {
                if (peaks[i2z].Apex.HeightAboveBaseline <= threshold)
                {
                    peaks.RemoveAt(i2z);
                }
                else
                {
                    i2z++;
                }
            }
        }

        /// <summary>
        /// Find the minimum of the sum of the two gaussian peaks by a binary search on the slope between xFirst and xLast.
        /// Returns: false if a minimum was found strictly inside the searched range, otherwise true.
        /// </summary>
        private static bool BinaryMinimumSearch(int nBinary, double xMaxPeak1, double xMaxPeak2, double yMaxPeak1, double yMaxPeak2, double width1, double width2, double xFirst, double xLast, double yFirst, double yLast, out double xMid, out double yMid)
        {
            // xLower/yLower and xUpper/yUpper hold the highest point seen on each side of the dip,
            // starting from the range ends with the caller's yFirst and yLast.
            double xLower = xFirst;
            double xUpper = xLast;
            double yLower = yFirst;
            double yUpper = yLast;
            bool bHalt = true;
            xMid = 0.5 * (xFirst + xLast);
            // yMid is set once before the loop so that it is defined even when nBinary is 0.
            yMid = yMaxPeak1 * Math.Exp(-Math.Pow((xMid - xMaxPeak1) / width1, 2)) + yMaxPeak2 * Math.Exp(-Math.Pow((xMid - xMaxPeak2) / width2, 2));

            // Each step halves the range; the 8 steps every caller passes shrink it to 1/256 of
            // its width, about 0.0039 for a range of 1.
            for (int i = 0; i < nBinary; i++)
            {
                xMid = 0.5 * (xFirst + xLast);
                // Evaluate y at mid point of the range.
                yMid = yMaxPeak1 * Math.Exp(-Math.Pow((xMid - xMaxPeak1) / width1, 2)) + yMaxPeak2 * Math.Exp(-Math.Pow((xMid - xMaxPeak2) / width2, 2));
                // The slope of the two-Gaussian sum is written without the common factor 2, which
                // does not change its sign, and the sign is all the bisection uses.
                double derivative = yMaxPeak1 * (xMaxPeak1 - xMid) * Math.Exp(-Math.Pow((xMid - xMaxPeak1) / width1, 2)) / Math.Pow(width1, 2.0) +
                    yMaxPeak2 * (xMaxPeak2 - xMid) * Math.Exp(-Math.Pow((xMid - xMaxPeak2) / width2, 2)) / Math.Pow(width2, 2.0);
                if (derivative < 0.0)
                {
                    // still descending, so the minimum lies to the right
                    xFirst = xMid;
                    // A higher point on the descending side replaces the left reference, so a dip
                    // must lie below the highest value met on that side.
                    if (yMid > yLower)
                    {
                        xLower = xMid;
                        yLower = yMid;
                    }
                }
                else
                {
                    xLast = xMid;
                    if (yMid > yUpper)
                    {
                        xUpper = xMid;
                        yUpper = yMid;
                    }
                }
            }
            // For example, a sum that falls over the whole range ends with yMid above yLast, so
            // this test fails and true is returned.
            if (xLower < xMid && xMid < xUpper && yLower > yMid && yMid < yUpper)
            {
                bHalt = false;
            }
            return bHalt;
        }

        /// <summary>
        /// Returns FittedWidth for peaks with FittedFunction 0 or asymmetry at most 1, and
        /// otherwise dScaleGamma × sqrt(asymmetry - 1) / FittedWidth. With gamma 2, asymmetry 2 and
        /// FittedWidth 0.5 this gives 2 × 1 / 0.5 = 4. Every caller in this class passes 2.0.
        /// </summary>
        public static double GetPeakWidth(Peak peak, double dScaleGamma)
        {
            double width;
            if (peak.FittedFunction == 0 || peak.FittedAsymmetry <= 1.0)
            {
                width = peak.FittedWidth;
            }
            else
            {
                width = dScaleGamma * Math.Sqrt(peak.FittedAsymmetry - 1.0) / peak.FittedWidth;
            }
            return width;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// New algorithm called if UseNewTrimOverlapScheme is checked
        /// Examine detected peaks and group separate detected peaks together if they seem related as merge peaks (they might be Gaussian peaks that overlap
        /// Each group will have a master peak which is typically the biggest peak, and other peaks that will be merged into the master
        /// </summary>
        private static void IdentifyPeaksInClusters(ItemCollection<Peak> peaks, double dScalePower, double dScaleWidth, double dScaleAsymmetry, double sMinorPercent, double sNarrowWidth, double sNarrowPercent, out List<int> iCluster, out List<int> iBiggestExample)
        {
            double minorNarrowPercent = 0.01 * sNarrowPercent;

            // iCluster gets one entry per peak (-1 for none) and iBiggestExample one entry per
            // cluster giving its example's index; MergePeaksInClusters expects exactly this
            // layout, and the peaks list may shrink in this method.
            int iNumPeaks = peaks.Count;
            List<double> ArrivalTimes = new List<double>();
            List<double> Intensities = new List<double>();
            List<double> PeakWidths = new List<double>();
            double maxTime = -1.0;
            iCluster = new List<int>();  //which "cluster" peak i is in, initialized to nothing
            for (int i = 0; i < iNumPeaks; i++)
            {
                ArrivalTimes.Add(peaks[i].Apex.RetentionTime);
                // A height of 100 becomes 10 with a power of 0.5.
                Intensities.Add(Math.Pow(peaks[i].Apex.HeightAboveBaseline, dScalePower));
                // A fitted width of 0.2 with a width factor of 1.4 becomes 0.28.
                PeakWidths.Add(dScaleWidth * GetPeakWidth(peaks[i], 2.0));
                if (ArrivalTimes[i] > maxTime)
                {
                    maxTime = ArrivalTimes[i];
                }
                iCluster.Add(-1);  // initialize means no meaningful meaning yet
            }
            iBiggestExample = new List<int>();
            int iCurrentCluster = 0;   //different ones are put in different "clusters"


            // Identify overlap behavior where a very low level peak exists on top of a larger band peak
            // This effectively chops off the wings of the large peak, since they are basically redundant with cruft
            // This mode is basically an optional first pass
            if (sMinorPercent > 0 || minorNarrowPercent > 0.0)
            {
                // Times are mirrored as maxTime - t; after the increment the latest peak maps to 1
                // rather than 0.
                maxTime += 1;  //avoid 0.0
                double minorPercent = 0.01 * sMinorPercent;
                // originally back and forward in case big peak first but small peak happens later
                // we want big peak not to get lost
                for (int j = 0; j <= 1; j++)
                {
                    // Each of the two passes reverses all parallel lists and mirrors the times, so
                    // the first pass scans from latest to earliest and the second restores the
                    // original order and times before scanning forward; iBiggestExample indices
                    // are mirrored too, so they keep pointing at the same peaks.
                    ArrivalTimes.Reverse(0, ArrivalTimes.Count);
                    Intensities.Reverse(0, Intensities.Count);
                    PeakWidths.Reverse(0, PeakWidths.Count);
                    iCluster.Reverse(0, iCluster.Count);
                    for (int i = 0; i < ArrivalTimes.Count; i++)
                    {
                        ArrivalTimes[i] = maxTime - ArrivalTimes[i];
                    }
                    for (int i = 0; i < iBiggestExample.Count; i++)
                    {
                        iBiggestExample[i] = peaks.Count - 1 - iBiggestExample[i];
                    }
                    int iHighestPeak;
                    double shape;
                    // For peak i, the following peaks are scanned until one is not minor, and the
                    // scan resumes from that peak, so a run of minor peaks is grouped under the
                    // peak before them.
                    for (int i = 0; i < ArrivalTimes.Count - 1; i = iHighestPeak)
                    {
                        iHighestPeak = i + 1;
                        for (int iLowerPeak = i + 1; iLowerPeak < ArrivalTimes.Count; iLowerPeak++)
                        {
                            iHighestPeak = iLowerPeak;
                            // shape is peak i's Gaussian evaluated at the later peak's time:
                            // intensity 10, width 0.28 and distance 0.14 give 10 × exp(-0.25) ≈
                            // 7.79.
                            shape = Intensities[i] * Math.Exp(-Math.Pow((ArrivalTimes[i] - ArrivalTimes[iLowerPeak]) / PeakWidths[i], 2));
                            // With shape 7.79, fractions 0.05 and 0.5 and NarrowWidth 0.1, any
                            // peak under 0.39 is minor, a peak of 2 with width 0.05 is minor, and
                            // the same peak with width 0.2 ends the scan.
                            if (!(Intensities[iLowerPeak] < (minorPercent * shape)) && (!(PeakWidths[iLowerPeak] < sNarrowWidth) || !(Intensities[iLowerPeak] < (minorNarrowPercent * shape))))
                            {
                                break;   // from iLower loop
                            }
                            // Peak i opens a cluster the first time a minor peak follows it and
                            // becomes that cluster's example.
                            if (iCluster[i] < 0)
                            {
                                iCluster[i] = iCurrentCluster;
                                iBiggestExample.Add(i);
                                iCurrentCluster++;
                            }
                            iCluster[iLowerPeak] = iCluster[i];
                            if (Intensities[iLowerPeak] > Intensities[i])
                            {
                                iBiggestExample[iCluster[iCurrentCluster - 1]] = iLowerPeak;  // after having created a new cluster
                            }
                        }
                    }
                }
                // Examples lose their cluster mark, so the removal below keeps them.
                for (int i = 0; i < iBiggestExample.Count; i++)
                {
                    iCluster[iBiggestExample[i]] = -1;  // keep the biggest peak of each group; its minor peaks are dropped below
                }
                // Every peak still carrying a cluster number is a minor peak; it is deleted from
                // peaks and from every parallel list at the same index, so all the lists stay
                // aligned.
                int z = 0;
                while (z < peaks.Count)
                {
                    if (iCluster[z] < 0)
                    {
                        z++;
                    }
                    else
                    {
                        peaks.RemoveAt(z);
                        ArrivalTimes.RemoveAt(z);
                        Intensities.RemoveAt(z);
                        PeakWidths.RemoveAt(z);
                        iCluster.RemoveAt(z);
                    }
                }
                // The remaining peaks are clustered afresh below, with cluster numbers and
                // examples restarted.
                iNumPeaks = peaks.Count;
                iBiggestExample = new List<int>();  // restarting
                iCurrentCluster = 0;   // restarting
            }

            // This is the main algorithm (see below for rest).
            // Proceed by peak height from high to low, and assemble neighbors within the same peak into clusters
            // Sort so that peak with highest intensity comes first, then lower intensity peaks next... 
            List<int> iEncounterOrder = new List<int>(new int[] { 0 });
            // Insertion sort of indices by descending intensity; among equal intensities the later
            // index is placed first, because >= inserts before the match. With no peaks the seed
            // entry 0 is never read, since the main loop does not run.
            for (int i = 1; i < iNumPeaks; i++)
            {
                // Maintain sorted list of arrival times of decreasing intensity
                bool bFound = false;
                for (int j = 0; j < iEncounterOrder.Count; j++)
                {
                    if (Intensities[i] >= Intensities[iEncounterOrder[j]])
                    {
                        iEncounterOrder.Insert(j, i);
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    iEncounterOrder.Add(i);
                }
            }
            // Proceed by descending intensities, adding the neighbor peaks of each peak to its cluster
            for (int ii = 0; ii < iNumPeaks; ii++)
            {
                // The peak with the highest intensity not yet visited seeds the walk; it may
                // already belong to a cluster a taller peak started, in which case its new
                // neighbours join that cluster.
                int iThisPeak = iEncounterOrder[ii];  // we always want to keep adding neighbors to this highest peak
                double xCenter = ArrivalTimes[iThisPeak];
                double yHeight = Intensities[iThisPeak];  //highest intensity of remaining peaks
                double width = PeakWidths[iThisPeak];
                bool bLow = true;
                int iNextPeak = iThisPeak;

                // Walk first towards later peaks, then towards earlier ones, stopping when there is no
                // evidence of the peaks belonging together
                for (int b = 1; b < iNumPeaks; b++)
                {
                    // The walk first moves to higher indices, which are later times because the
                    // list is time-sorted; b counts all steps, including the one spent turning
                    // round, so a walk makes at most iNumPeaks - 1 steps.
                    if (bLow)
                    {
                        iNextPeak = iNextPeak + 1;
                    }
                    else
                    {
                        iNextPeak = iNextPeak - 1;
                    }
                    // Past the last peak, the walk restarts from the seed and goes to earlier
                    // times.
                    if (iNextPeak >= iNumPeaks)
                    {
                        bLow = false;  // switch to going lower in arrival time
                        iNextPeak = iThisPeak;
                        continue;
                    }
                    if (iNextPeak < 0)
                    {
                        break;
                    }
                    if (iCluster[iNextPeak] >= 0 || Intensities[iNextPeak] > Intensities[iThisPeak])
                    { // Existing cluster for this peak OR peak is higher than our exemplar
                        // Turning round is skipped when already walking towards earlier peaks or
                        // when the seed is the first peak, because then there is nothing left to
                        // visit.
                        if (!bLow || iThisPeak <= 0)
                        {
                            break;
                        }
                        bLow = false;  // switch to going lower in arrival time
                        iNextPeak = iThisPeak;
                        continue; // get back to for loop
                    }

                    double nextTime = ArrivalTimes[iNextPeak];
                    double nextIntensity = Intensities[iNextPeak];
                    double nextWidth = PeakWidths[iNextPeak];
                    double leftTime;
                    double leftIntensity;
                    double leftWidth;
                    double rightTime;
                    double rightIntensity;
                    double rightWidth;
                    if (xCenter < nextTime)  //this is a peak to the right of the population peak
                    {
                        leftTime = xCenter;
                        leftIntensity = yHeight;
                        leftWidth = width;
                        rightTime = nextTime;
                        rightIntensity = nextIntensity;
                        rightWidth = nextWidth;
                    }
                    else
                    {
                        leftTime = nextTime;
                        leftIntensity = nextIntensity;
                        leftWidth = nextWidth;
                        rightTime = xCenter;
                        rightIntensity = yHeight;
                        rightWidth = width;
                    }
                    if (bLow)
                    {
                        // Make the widths more permissive while walking towards later peaks
                        leftWidth = dScaleAsymmetry * leftWidth;
                        rightWidth = dScaleAsymmetry * rightWidth;
                    }
                    // leftReach is one width right of the left apex and rightReach one width left
                    // of the right apex; comparing them tells whether the two width bands overlap.
                    double leftReach = leftTime + leftWidth;
                    double rightReach = rightTime - rightWidth;

                    // Look for a dip in the sum of the two gaussians between the peaks; without a dip the peaks are merged.
                    bool okay = true;
                    // Apexes more than three of the larger widths apart are kept separate; widths
                    // 0.28 and 0.2 allow at most 0.84. When each apex lies inside the other's
                    // band, none of the dip tests run and the pair stays joined.
                    if ((rightTime - leftTime) > (3.0 * Math.Max(leftWidth, rightWidth)))
                    {
                        okay = false;
                    }
                    else if (!(rightReach < leftTime) || !(rightTime < leftReach))
                    {
                        // Separate bands: the slope of the summed profile is taken at each band
                        // edge, and falling at leftReach while rising at rightReach means a dip
                        // lies between them.
                        if (leftReach < rightReach)
                        {
                            // Like BinaryMinimumSearch, these slopes omit the factor 2 of the
                            // Gaussian derivative; only their signs are used.
                            double derivative0 = leftIntensity * (leftTime - leftReach) * Math.Exp(-Math.Pow((leftReach - leftTime) / leftWidth, 2.0)) / Math.Pow(leftWidth, 2.0) +
                                rightIntensity * (rightTime - leftReach) * Math.Exp(-Math.Pow((leftReach - rightTime) / rightWidth, 2.0)) / Math.Pow(rightWidth, 2.0);
                            double derivative1 = leftIntensity * (leftTime - rightReach) * Math.Exp(-Math.Pow((rightReach - leftTime) / leftWidth, 2.0)) / Math.Pow(leftWidth, 2.0) +
                                rightIntensity * (rightTime - rightReach) * Math.Exp(-Math.Pow((rightTime - rightReach) / rightWidth, 2.0)) / Math.Pow(rightWidth, 2.0);
                            if ((derivative0 < 0) && (derivative1 > 0))
                            {
                                okay = false;
                            }
                            // If the profile still rises past leftReach, the stretch from the left
                            // apex to leftReach is searched for a dip; if it already falls before
                            // rightReach, the stretch from rightReach to the right apex is
                            // searched. A dip found sets okay to false.
                            if (!(derivative0 > 0) || !(derivative1 < 0))
                            {
                                double xMiddle;
                                double yMiddle;
                                if (derivative0 > 0)
                                {
                                    double yStart = leftIntensity + rightIntensity * Math.Exp(-Math.Pow((leftTime - rightTime) / rightWidth, 2.0));
                                    double yEnd = leftIntensity * Math.Exp(-Math.Pow((leftReach - leftTime) / leftWidth, 2.0)) + rightIntensity * Math.Exp(-Math.Pow((leftReach - rightTime) / rightWidth, 2.0));
                                    okay = BinaryMinimumSearch(8, leftTime, rightTime, leftIntensity, rightIntensity, leftWidth, rightWidth, leftTime, leftReach, yStart, yEnd, out xMiddle, out yMiddle);
                                }
                                else if (derivative1 < 0)
                                {
                                    double yStart = leftIntensity * Math.Exp(-Math.Pow((rightReach - leftTime) / leftWidth, 2.0)) + rightIntensity * Math.Exp(-Math.Pow((rightReach - rightTime) / rightWidth, 2.0));
                                    double yEnd = leftIntensity * Math.Exp(-Math.Pow((rightTime - leftTime) / leftWidth, 2.0)) + rightIntensity * Math.Exp(-Math.Pow((rightTime - rightTime) / rightWidth, 2.0));
                                    okay = BinaryMinimumSearch(8, leftTime, rightTime, leftIntensity, rightIntensity, leftWidth, rightWidth, rightReach, rightTime, yStart, yEnd, out xMiddle, out yMiddle);
                                }
                            }
                        }
                        else if (leftReach > rightReach)
                        {
                            // Overlapping bands: each of the two stretches, left apex to
                            // rightReach and leftReach to right apex, is searched only if it is
                            // non-empty.
                            bool leftRangeOpen = leftTime < rightReach;
                            bool rightRangeOpen = leftReach < rightTime;
                            double yLeftStart = leftIntensity + rightIntensity * Math.Exp(-Math.Pow((leftTime - rightTime) / rightWidth, 2.0));
                            double yLeftEnd = leftIntensity * Math.Exp(-Math.Pow((rightReach - leftTime) / leftWidth, 2.0)) + rightIntensity * Math.Exp(-Math.Pow((rightReach - rightTime) / rightWidth, 2.0));
                            double yRightStart = leftIntensity * Math.Exp(-Math.Pow((leftReach - leftTime) / leftWidth, 2.0)) + rightIntensity * Math.Exp(-Math.Pow((leftReach - rightTime) / rightWidth, 2.0));
                            double yRightEnd = leftIntensity * Math.Exp(-Math.Pow((rightTime - leftTime) / leftWidth, 2.0)) + rightIntensity;
                            double slopeLeft = leftIntensity * (leftTime - rightReach) * Math.Exp(-Math.Pow((rightReach - leftTime) / leftWidth, 2.0)) / Math.Pow(leftWidth, 2.0) +
                                rightIntensity * (rightTime - rightReach) * Math.Exp(-Math.Pow((rightReach - rightTime) / rightWidth, 2.0)) / Math.Pow(rightWidth, 2.0);
                            double slopeRight = leftIntensity * (leftTime - leftReach) * Math.Exp(-Math.Pow((leftReach - leftTime) / leftWidth, 2.0)) / Math.Pow(leftWidth, 2.0) +
                                rightIntensity * (rightTime - leftReach) * Math.Exp(-Math.Pow((leftReach - rightTime) / rightWidth, 2.0)) / Math.Pow(rightWidth, 2.0);
                            double curvatureLeft = -leftIntensity / Math.Pow(leftWidth, 2.0) +
                                -rightIntensity * (1.0 - Math.Pow((rightTime - leftTime) / rightWidth, 2.0)) * Math.Exp(-Math.Pow((leftTime - rightTime) / rightWidth, 2.0)) / Math.Pow(rightWidth, 2.0);
                            double curvatureRight = -leftIntensity * (1.0 - Math.Pow((leftTime - rightTime) / leftWidth, 2.0)) * Math.Exp(-Math.Pow((rightTime - leftTime) / leftWidth, 2.0)) / Math.Pow(leftWidth, 2.0) +
                                -rightIntensity / Math.Pow(rightWidth, 2.0);
                            double xMiddle;
                            double yMiddle;
                            // The left stretch is searched only when curvatureLeft is negative and
                            // the sum still rises at rightReach; the right stretch only when
                            // curvatureRight is negative and the sum falls at leftReach.
                            if (leftRangeOpen && (curvatureLeft < 0) && (slopeLeft > 0))
                            {
                                okay = BinaryMinimumSearch(8, leftTime, rightTime, leftIntensity, rightIntensity, leftWidth, rightWidth, leftTime, rightReach, yLeftStart, yLeftEnd, out xMiddle, out yMiddle);
                            }
                            // The right stretch is checked only if the left one found no dip.
                            if (okay)
                            {
                                if (rightRangeOpen && (slopeRight < 0.0) && (curvatureRight < 0.0))
                                {
                                    okay = BinaryMinimumSearch(8, leftTime, rightTime, leftIntensity, rightIntensity, leftWidth, rightWidth, leftReach, rightTime, yRightStart, yRightEnd, out xMiddle, out yMiddle);
                                }
                            }
                        }
                    }
                    // A dip ends the walk in this direction: the walk turns to earlier peaks or
                    // stops, just as when a clustered or taller peak is met.
                    if (!okay)
                    {
                        if (!bLow || iThisPeak <= 0)
                        {
                            break;
                        }
                        bLow = false;  // switch to going lower in arrival time
                        iNextPeak = iThisPeak;
                        continue; // get back to for loop
                    }
                    else
                    {
                        // The bands of two peaks appear to overlap, place them in a merge list
                        if (iCluster[iNextPeak] < 0 || iCluster[iThisPeak] < 0)
                        {
                            if (iCluster[iThisPeak] >= 0)
                            {
                                iCluster[iNextPeak] = iCluster[iThisPeak];
                            }
                            else if (iCluster[iNextPeak] < 0)
                            {
                                iCluster[iThisPeak] = iCurrentCluster;
                                iCluster[iNextPeak] = iCurrentCluster;
                                iBiggestExample.Add(iThisPeak);
                                iCurrentCluster++;      // increment number of clusters so far
                            }
                        }
                    }
                }
            }
        } // Identify peaks that should be merged together

        /// <summary>
        /// Uses the layout built by the Identify routines: iCluster[z] is peak z's cluster or
        /// negative for none, and iBiggestExample[c] is the index of cluster c's example. Each
        /// non-example member is added to its example's MergePeaks and then removed from peaks,
        /// with iCluster reduced in step, so both lists must start with one entry per peak.
        /// </summary>
        private static void MergePeaksInClusters(List<int> iCluster, List<int> iBiggestExample, ref ItemCollection<Peak> peaks)
        {
            // Move small items into the clusters under their master peak, removing them from the list if present
            int i = peaks.Count;
            for (int z = 0; z < i; z++)
            {
                if (iCluster[z] >= 0)
                {
                    int yy = iCluster[z];
                    int xExample = iBiggestExample[yy];
                    if (z != xExample)
                    {//Not the main cluster peak, so merge into the cluster
                        peaks[xExample].MergePeaks.Add(peaks[z]);
                        // -2 separates moved peaks from unclustered ones at -1. Removal waits
                        // until all moves are done, because removing during this loop would shift
                        // the indices iBiggestExample refers to.
                        iCluster[z] = -2;  // mark that it belongs to another cluster, for cruft collection below
                    }
                }
            }

            // Clear moved peaks out of peaks list, leaving merged clusters
            int j = 0;
            while (j < peaks.Count)
            {
                if (iCluster[j] <= -2)
                {  // removing minor peaks now
                    peaks.RemoveAt(j);
                    iCluster.RemoveAt(j);
                }
                else
                {
                    j++;
                }
            }
        }

        /// <summary>
        /// Latest right boundary among the peak and its MergePeaks: a right boundary of 5.2 with a
        /// merged peak ending at 5.6 gives 5.6.
        /// </summary>
        public static double GetMaxRT(Peak peak)
        {
            double max = peak.Right.RetentionTime;
            for (int i = 0; i < peak.MergePeaks.Count; i++)
            {
                max = Math.Max(max, peak.MergePeaks[i].Right.RetentionTime);
            }
            return max;
        }

        /// <summary>
        /// Earliest left boundary among the peak and its MergePeaks, found the same way.
        /// </summary>
        public static double GetMinRT(Peak peak)
        {
            double min = peak.Left.RetentionTime;
            for (int i = 0; i < peak.MergePeaks.Count; i++)
            {
                min = Math.Min(min, peak.MergePeaks[i].Left.RetentionTime);
            }
            return min;
        }

        /// <summary>
        /// Moves the left boundaries of the peak and of every MergePeaks entry forward to xTargetRT
        /// but never back: with target 3.4, a left boundary of 3.0 becomes 3.4 and one of 3.6
        /// stays.
        /// </summary>
        public static void SetLeftRTs(ref Peak peak, double xTargetRT)
        {
            // The boundary is read, changed and assigned back, so the change takes effect even if
            // PeakPoint is a value type whose copy would otherwise be discarded.
            PeakPoint tempp = peak.Left;
            tempp.RetentionTime = Math.Max(tempp.RetentionTime, xTargetRT);
            peak.Left = tempp;
            for (int i = 0; i < peak.MergePeaks.Count; i++)
            {
                tempp = peak.MergePeaks[i].Left;
                tempp.RetentionTime = Math.Max(tempp.RetentionTime, xTargetRT);
                peak.MergePeaks[i].Left = tempp;
            }
        }

        /// <summary>
        /// Mirror of SetLeftRTs: right boundaries are pulled back to xTargetRT, never pushed later.
        /// </summary>
        public static void SetRightRTs(ref Peak peak, double xTargetRT)
        {
            PeakPoint tempp = peak.Right;
            tempp.RetentionTime = Math.Min(tempp.RetentionTime, xTargetRT);
            peak.Right = tempp;
            for (int i = 0; i < peak.MergePeaks.Count; i++)
            {
                tempp = peak.MergePeaks[i].Right;
                tempp.RetentionTime = Math.Min(tempp.RetentionTime, xTargetRT);
                peak.MergePeaks[i].Right = tempp;
            }
        }

        // Keep the left boundary no further than widthRatio peak widths before the apex.
        private static void RestrictLeftBoundaries(ref Peak peak, double widthRatio)
        {
            // The limit is the apex minus widthRatio widths: apex 10.0, width 0.5 and ratio 0.7
            // give 9.65, so any left boundary before 9.65, including those of merged peaks, moves
            // to 9.65.
            double width = LargeMoleculePeakDetector.GetPeakWidth(peak, 2.0);
            double xTargetRT = peak.Apex.RetentionTime - widthRatio * width;
            Peak tempp = peak;
            LargeMoleculePeakDetector.SetLeftRTs(ref tempp, xTargetRT);
            peak = tempp;
        }

        /// <summary>
        /// Enhanced version of overlaps detection, trims predecessor peaks away from their overlaps
        /// </summary>
        private static void TrimMergedPeakOverlaps(ref ItemCollection<Peak> peaks)
        {
            // A width ratio of zero runs only the dip trimming.
            TrimMergedPeakOverlaps(ref peaks, 0.0);
        }

        /// <summary>
        /// Peaks must be in time order. For each neighbour pair, BinaryMinimumSearch places a split
        /// point between the previous peak's furthest-reaching member and the current peak's
        /// earliest-reaching member, and the previous right and current left boundaries are clamped
        /// to it. Unless the two then touch, the current left boundaries are also limited to
        /// widthRatio widths before the apex.
        /// </summary>
        private static void TrimMergedPeakOverlaps(ref ItemCollection<Peak> peaks, double widthRatio)
        {

            // Holds the previous peak's member whose band reaches furthest right; the starting
            // values are read only when i > 0, by which point they have been set.
            double pretimecenter = -1.0;
            double preintensityheightbaseline = 0;
            double prepeakwidth = 0;
            for (int i = 0; i < peaks.Count; i++)
            {
                double timecenter = peaks[i].Apex.RetentionTime;
                double intensityheightbaseline = peaks[i].Apex.HeightAboveBaseline;
                double temppeakwidth = LargeMoleculePeakDetector.GetPeakWidth(peaks[i], 2.0);
                double peakpeaktime = timecenter;
                double peakpeakintensity = intensityheightbaseline;
                double peakpeakwidth = temppeakwidth;
                for (int j = 0; j < peaks[i].MergedPeaks.Count; j++)
                {
                    double mtimecenter = peaks[i].MergedPeaks[j].Apex.RetentionTime;
                    double mintensityheightbaseline = peaks[i].MergedPeaks[j].Apex.HeightAboveBaseline;
                    double mtemppeakwidth = LargeMoleculePeakDetector.GetPeakWidth(peaks[i].MergedPeaks[j], 2.0);
                    // Among the peak and its MergedPeaks, picks the member whose band, apex minus
                    // width, starts earliest; that member faces the previous peak.
                    if (mtimecenter - mtemppeakwidth < peakpeaktime - peakpeakwidth)
                    {
                        peakpeaktime = mtimecenter;
                        peakpeakintensity = mintensityheightbaseline;
                        peakpeakwidth = mtemppeakwidth;
                    }

                }
                bool okay = true;
                if (i > 0)
                {
                    double xdrop;
                    double ydrop;
                    // The search runs over the whole stretch between the two facing apexes, with
                    // the apex heights as end values; only the location xdrop is used, which is
                    // the last bisection midpoint whether or not a dip was confirmed.
                    LargeMoleculePeakDetector.BinaryMinimumSearch(8, pretimecenter, peakpeaktime, preintensityheightbaseline, peakpeakintensity, prepeakwidth, peakpeakwidth, pretimecenter, peakpeaktime, preintensityheightbaseline, peakpeakintensity, out xdrop, out ydrop);
                    Peak tempp = peaks[i - 1];
                    LargeMoleculePeakDetector.SetRightRTs(ref tempp, xdrop);
                    peaks[i - 1] = tempp;
                    tempp = peaks[i];
                    LargeMoleculePeakDetector.SetLeftRTs(ref tempp, xdrop);
                    peaks[i] = tempp;
                    // After clamping, the previous latest right is at most xdrop and the current
                    // earliest left at least xdrop, so a difference under 0.001 means both were
                    // cut to the split point.
                    if ((Math.Abs(LargeMoleculePeakDetector.GetMaxRT(peaks[i - 1]) - LargeMoleculePeakDetector.GetMinRT(peaks[i]))) < 0.001)  // avoid restricting a peak that has no width left
                    {
                        okay = false;
                    }
                }
                if ((okay == true) && (widthRatio > 0.0))
                {
                    Peak tempp = peaks[i];
                    LargeMoleculePeakDetector.RestrictLeftBoundaries(ref tempp, widthRatio);
                    peaks[i] = tempp;
                }
                // Apex times, heights and widths are taken from before this peak's trimming;
                // trimming moves only boundaries, not apexes.
                pretimecenter = timecenter;
                preintensityheightbaseline = intensityheightbaseline;
                prepeakwidth = temppeakwidth;
                for (int m = 0; m < peaks[i].MergedPeaks.Count; m++)
                {
                    double mtimecenter = peaks[i].MergedPeaks[m].Apex.RetentionTime;
                    double mintensityheightbaseline = peaks[i].MergedPeaks[m].Apex.HeightAboveBaseline;
                    double mtemppeakwidth = LargeMoleculePeakDetector.GetPeakWidth(peaks[i].MergedPeaks[m], 2.0);
                    // Among the peak and its merged members, the one whose band, apex plus width,
                    // ends latest becomes the reference for the next peak.
                    if (mtimecenter + mtemppeakwidth > pretimecenter + prepeakwidth)
                    {
                        pretimecenter = mtimecenter;
                        preintensityheightbaseline = mintensityheightbaseline;
                        prepeakwidth = mtemppeakwidth;
                    }
                }
            } // end of peaks loop
        }


        /// <summary>
        /// Prune lesserPeaks away if there already exists a peak detected by PeakDetect()
        /// Options for more advanced identification and merge with peaks remaining
        /// </summary>
        private static void PruneAndMergeLesserPeaks(ItemCollection<Peak> lesserPeaks, ref ItemCollection<Peak> peaks)
        {
            // For each main peak, the combined extent over itself and its merged peaks is recorded
            // at the same index, along with the tallest main height.
            double maxHeight = 0.0;
            List<double> mergedPeakStartLeftRTs = new List<double>();
            List<double> mergedPeakEndRightRTs = new List<double>();
            for (int i = 0; i < peaks.Count; i++)
            {
                maxHeight = Math.Max(maxHeight, peaks[i].Apex.HeightAboveBaseline);
                mergedPeakStartLeftRTs.Add(peaks[i].Left.RetentionTime);
                mergedPeakEndRightRTs.Add(peaks[i].Right.RetentionTime);
                for (int j = 0; j < peaks[i].MergedPeaks.Count; j++)
                {
                    mergedPeakStartLeftRTs[i] = Math.Min(mergedPeakStartLeftRTs[i], peaks[i].MergedPeaks[j].Left.RetentionTime);
                    mergedPeakEndRightRTs[i] = Math.Max(mergedPeakEndRightRTs[i], peaks[i].MergedPeaks[j].Right.RetentionTime);
                }
            }
            // A lesser peak is dropped if its apex lies within 0.001 of a main apex, or strictly
            // inside the combined extent of a main peak at least a tenth as tall as the tallest;
            // with a tallest height of 5000, only main peaks of 500 or more can cover lesser
            // peaks.
            double intensityThresholdToRemoveLesserPeaks = 0.1 * maxHeight;
            int k = 0;
            // k advances only when nothing was removed at k.
            while (k < lesserPeaks.Count)
            {
                double lessRetentionTime = lesserPeaks[k].Apex.RetentionTime;
                bool removedAnyPeaks = false;
                for (int i = 0; i < peaks.Count; i++)
                {
                    if (Math.Abs(lessRetentionTime - peaks[i].Apex.RetentionTime) < 0.001)
                    {//the same peak anyway
                        lesserPeaks.RemoveAt(k);
                        removedAnyPeaks = true;
                        break;
                    }
                    else if ((peaks[i].Apex.HeightAboveBaseline >= intensityThresholdToRemoveLesserPeaks) && (mergedPeakStartLeftRTs[i] < lessRetentionTime) && (lessRetentionTime < mergedPeakEndRightRTs[i]))
                    {
                        lesserPeaks.RemoveAt(k);
                        removedAnyPeaks = true;
                        break;
                    }
                }
                if (!removedAnyPeaks)
                {
                    k++;
                }
            }
            // Survivors are added as separate peaks; the extents computed above cover only the
            // original main peaks.
            for (int i = 0; i < lesserPeaks.Count; i++)
            {
                peaks.Add(lesserPeaks[i]);
            }

            // Sorted by apex time so that each adjacent pair below is a pair of neighbours.
            peaks.Sort( (Peak p1, Peak p2) => { return p1.Apex.RetentionTime.CompareTo(p2.Apex.RetentionTime); });
            // Boundaries between neighbour pairs are settled from left to right, and the taller
            // peak gives way. If the left peak is shorter, the right peak's left boundaries move
            // up to the left peak's right boundary; equal heights take the other branch.
            for (int i = 1; i < peaks.Count; i++)
            {
                if (peaks[i - 1].Apex.HeightAboveBaseline < peaks[i].Apex.HeightAboveBaseline)
                {//smaller peak on the left, make sure it is entirely less width than the next, bigger, peak on the right
                    // For example, if the shorter left peak ends at 8.2 and the taller right peak
                    // starts at 7.9, the right peak's left boundary moves to 8.2.
                    double newLeftRT = peaks[i - 1].Right.RetentionTime;
                    Peak tempp = peaks[i];
                    LargeMoleculePeakDetector.SetLeftRTs(ref tempp, newLeftRT);
                    peaks[i] = tempp;
                    int j = 0;
                    // Merged members whose left boundary is at or before the new left edge are
                    // dropped from the merge list; the index moves only when a member is kept.
                    while (j < peaks[i].MergedPeaks.Count)
                    {
                        if (peaks[i].MergedPeaks[j].Left.RetentionTime <= newLeftRT)
                        {
                            peaks[i].MergePeaks.RemoveAt(j);
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
                else
                {//bigger peak on the left, make sure it never bleeds into the smaller peak on the right
                    // Otherwise the left peak's right boundaries are pulled back to the right
                    // peak's left boundary, and its merged members ending at or after that point
                    // are dropped.
                    double newRightRT = peaks[i].Left.RetentionTime;
                    Peak tempp = peaks[i - 1];
                    LargeMoleculePeakDetector.SetRightRTs(ref tempp, newRightRT);
                    peaks[i - 1] = tempp;
                    int j = 0;
                    while (j < peaks[i - 1].MergedPeaks.Count)
                    {
                        if (peaks[i - 1].MergedPeaks[j].Right.RetentionTime >= newRightRT)
                        {
                            peaks[i - 1].MergePeaks.RemoveAt(j);
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Original algorithm, used when UseNewTrimOverlapScheme is not checked
        /// Examine detected peaks and group separate detected peaks together if they seem related as merge peaks (they might be Gaussian peaks that overlap
        /// </summary>
        private static void IdentifyPeaksInClustersPD20(ItemCollection<Peak> peaks, bool doMergeTweak, double sMinorPercent, double sNarrowWidth, double sNarrowPercent, out List<int> iCluster, out List<int> iBiggestExample)
        {
            // With doMergeTweak false, as the caller passes, the width scale is 2.0, the same
            // factor GetPeakWidth gets elsewhere; true would give 0.8.
            double minorNarrowWidth = sNarrowWidth;
            double minorNarrowPercent = 0.01 * sNarrowPercent;
            double overrideWidthScale = 2.0;
            if (doMergeTweak)
            {
                overrideWidthScale = 0.8;
            }

            int iNumPeaks = peaks.Count;
            List<double> ArrivalTimes = new List<double>();
            List<double> Intensities = new List<double>();
            List<double> PeakWidths = new List<double>();
            double maxTime = -1.0;
            iCluster = new List<int>();
            for (int i = 0; i < iNumPeaks; i++)
            {
                ArrivalTimes.Add(peaks[i].Apex.RetentionTime);
                // Raw heights are used here, without the power scaling of the newer scheme.
                Intensities.Add(peaks[i].Apex.HeightAboveBaseline);
                // The same width rule as GetPeakWidth, written inline with overrideWidthScale.
                if ((peaks[i].FittedFunction == 0) || (peaks[i].FittedAsymmetry <= 1.0))
                {
                    PeakWidths.Add(peaks[i].FittedWidth);
                }
                else
                {
                    PeakWidths.Add(overrideWidthScale * Math.Sqrt(peaks[i].FittedAsymmetry - 1.0) / peaks[i].FittedWidth);
                }
                if (ArrivalTimes[i] > maxTime)
                {
                    maxTime = ArrivalTimes[i];
                }
                iCluster.Add(-1);  // initialize means no meaningful meaning yet
            }
            iBiggestExample = new List<int>();
            int iCurrentCluster = 0;   //different ones are put in different "clusters"

            // Identify overlap behavior where a very low level peak exists on top of a larger band peak
            // This effectively chops off the wings of the large peak, since they are basically redundant with cruft
            if (sMinorPercent > 0 || minorNarrowPercent > 0.0)
            {
                // This minor-peak pass matches the newer scheme's, but uses unscaled heights and
                // widths, so NarrowWidth is compared with the unscaled width.
                maxTime += 1;  //avoid 0.0
                double minorPercent = 0.01 * sMinorPercent;
                for (int j = 0; j <= 1; j++)
                {
                    ArrivalTimes.Reverse(0, ArrivalTimes.Count);
                    Intensities.Reverse(0, Intensities.Count);
                    PeakWidths.Reverse(0, PeakWidths.Count);
                    iCluster.Reverse(0, iCluster.Count);
                    for (int i = 0; i < ArrivalTimes.Count; i++)
                    {
                        ArrivalTimes[i] = maxTime - ArrivalTimes[i];
                    }
                    for (int i = 0; i < iBiggestExample.Count; i++)
                    {
                        iBiggestExample[i] = peaks.Count - 1 - iBiggestExample[i];
                    }
                    int iHighestPeak;
                    double shape;
                    for (int i = 0; i < ArrivalTimes.Count - 1; i = iHighestPeak)
                    {
                        iHighestPeak = i + 1;
                        for (int iLowerPeak = i + 1; iLowerPeak < ArrivalTimes.Count; iLowerPeak++)
                        {
                            iHighestPeak = iLowerPeak;
                            shape = Intensities[i] * Math.Exp(-Math.Pow((ArrivalTimes[i] - ArrivalTimes[iLowerPeak]) / PeakWidths[i], 2));
                            if (!(Intensities[iLowerPeak] < (minorPercent * shape)) && (!(PeakWidths[iLowerPeak] < minorNarrowWidth) || !(Intensities[iLowerPeak] < (minorNarrowPercent * shape))))
                            {
                                break;
                            }
                            if (iCluster[i] < 0)
                            {
                                iCluster[i] = iCurrentCluster;
                                iBiggestExample.Add(i);
                                iCurrentCluster++;
                            }
                            iCluster[iLowerPeak] = iCluster[i];
                            if (Intensities[iLowerPeak] > Intensities[i])
                            {
                                iBiggestExample[iCluster[iCurrentCluster - 1]] = iLowerPeak;
                            }
                        }
                    }
                }
                for (int i = 0; i < iBiggestExample.Count; i++)
                {
                    iCluster[iBiggestExample[i]] = -1;
                }
                int z = 0;
                while (z < peaks.Count)
                {
                    if (iCluster[z] < 0)
                    {
                        z++;
                    }
                    else
                    {
                        peaks.RemoveAt(z);
                        ArrivalTimes.RemoveAt(z);
                        Intensities.RemoveAt(z);
                        PeakWidths.RemoveAt(z);
                        iCluster.RemoveAt(z);
                    }
                }
                iNumPeaks = peaks.Count;
                iBiggestExample = new List<int>();  // restarting
                iCurrentCluster = 0;   // restarting
            }

            // Main algorithm: walk from earlier to later peaks and join neighbours whose summed profile shows no dip between them
            int iLower = 0;
            // These previous-pair values persist across restarts of iLower, so a pair can be
            // rejected because of the pair accepted just before it; previousLowerY at -1 marks
            // that no pair has been accepted yet.
            bool previousSawDescent = false;
            double previousLowerY = -1;
            double previousUpperY = -1;
            // Each restart sets iLower to a larger index, so the loop ends; the method also
            // returns as soon as one lower peak reaches through to the last peak without a
            // restart.
            while (iLower < iNumPeaks - 1)
            {
                double lowerTime = ArrivalTimes[iLower];
                double lowerIntensity = Intensities[iLower];
                double lowerWidth = PeakWidths[iLower];
                double lowerRightEdge = lowerTime + lowerWidth;
                bool restarted = false;
                bool sawDescent = false;
                for (int iUpper = iLower + 1; iUpper < iNumPeaks; iUpper++)
                {
                    double upperTime = ArrivalTimes[iUpper];
                    double upperIntensity = Intensities[iUpper];
                    double upperWidth = PeakWidths[iUpper];
                    double upperLeftEdge = upperTime - upperWidth;
                    double upperRightEdge = upperTime + upperWidth;
                    // pairLowerY and pairUpperY are the summed profile at the lower and the upper
                    // apex.
                    double pairLowerY = lowerIntensity + upperIntensity * Math.Exp(-Math.Pow((upperTime - lowerTime) / upperWidth, 2));
                    double pairUpperY = upperIntensity + lowerIntensity * Math.Exp(-Math.Pow((upperTime - lowerTime) / lowerWidth, 2));
                    bool okay = true;
                    double derivative0;
                    double derivative1 = 0.0;
                    // Same three-width separation limit as the newer scheme; when each apex lies
                    // inside the other's band, the tests are skipped and the pair stays joined.
                    if ((upperTime - lowerTime) > (3.0 * Math.Max(lowerWidth, upperWidth)))
                    {
                        okay = false;
                    }
                    else if (!(upperLeftEdge < lowerTime) || !(upperTime < lowerRightEdge))
                    {
                        // Separate bands: falling at the lower band's right edge and rising at the
                        // upper band's left edge marks a dip. These slopes keep the factor 2 of
                        // the Gaussian derivative.
                        if (lowerRightEdge < upperLeftEdge)
                        {
                            derivative0 = 2.0 * lowerIntensity * (lowerTime - lowerRightEdge) * Math.Exp(-Math.Pow((lowerRightEdge - lowerTime) / lowerWidth, 2.0)) / Math.Pow(lowerWidth, 2.0) +
                                2.0 * upperIntensity * (upperTime - lowerRightEdge) * Math.Exp(-Math.Pow((lowerRightEdge - upperTime) / upperWidth, 2.0)) / Math.Pow(upperWidth, 2.0);
                            derivative1 = 2.0 * lowerIntensity * (lowerTime - upperLeftEdge) * Math.Exp(-Math.Pow((upperLeftEdge - lowerTime) / lowerWidth, 2.0)) / Math.Pow(lowerWidth, 2.0) +
                                2.0 * upperIntensity * (upperTime - upperLeftEdge) * Math.Exp(-Math.Pow((upperTime - upperLeftEdge) / upperWidth, 2.0)) / Math.Pow(upperWidth, 2.0);
                            if ((derivative0 < 0) && (derivative1 > 0))
                            {
                                okay = false;
                            }
                        }
                        else if (lowerRightEdge > upperLeftEdge)
                        {
                            // Overlapping bands: the inner probes are the band edges and the outer
                            // probes lie one further width out, each clamped into the stretch
                            // between the two apexes.
                            double xInnerLeft = upperLeftEdge;
                            if (xInnerLeft < lowerTime)
                            {
                                xInnerLeft = lowerTime;
                            }
                            double xInnerRight = lowerRightEdge;
                            if (xInnerRight > upperTime)
                            {
                                xInnerRight = upperTime;
                            }
                            double xOuterLeft = upperLeftEdge - upperWidth;
                            if (xOuterLeft < lowerTime)
                            {
                                xOuterLeft = lowerTime;
                            }
                            double xOuterRight = lowerRightEdge + lowerWidth;
                            if (xOuterRight > upperTime)
                            {
                                xOuterRight = upperTime;
                            }
                            double yInnerLeft = lowerIntensity * Math.Exp(-Math.Pow((xInnerLeft - lowerTime) / lowerWidth, 2)) + upperIntensity * Math.Exp(-Math.Pow((xInnerLeft - upperTime) / upperWidth, 2));
                            double yInnerRight = lowerIntensity * Math.Exp(-Math.Pow((xInnerRight - lowerTime) / lowerWidth, 2)) + upperIntensity * Math.Exp(-Math.Pow((xInnerRight - upperTime) / upperWidth, 2));
                            double yOuterLeft = lowerIntensity * Math.Exp(-Math.Pow((xOuterLeft - lowerTime) / lowerWidth, 2)) + upperIntensity * Math.Exp(-Math.Pow((xOuterLeft - upperTime) / upperWidth, 2));
                            double yOuterRight = lowerIntensity * Math.Exp(-Math.Pow((xOuterRight - lowerTime) / lowerWidth, 2)) + upperIntensity * Math.Exp(-Math.Pow((xOuterRight - upperTime) / upperWidth, 2));
                            double yLowerApex = lowerIntensity + upperIntensity * Math.Exp(-Math.Pow((lowerTime - upperTime) / upperWidth, 2));
                            double yUpperApex = lowerIntensity * Math.Exp(-Math.Pow((upperTime - lowerTime) / lowerWidth, 2)) + upperIntensity;
                            derivative0 = 2.0 * lowerIntensity * (lowerTime - xInnerLeft) * Math.Exp(-Math.Pow((xInnerLeft - lowerTime) / lowerWidth, 2.0)) / Math.Pow(lowerWidth, 2.0) +
                                2.0 * upperIntensity * (upperTime - xInnerLeft) * Math.Exp(-Math.Pow((xInnerLeft - upperTime) / upperWidth, 2.0)) / Math.Pow(upperWidth, 2.0);
                            derivative1 = 2.0 * lowerIntensity * (lowerTime - xInnerRight) * Math.Exp(-Math.Pow((xInnerRight - lowerTime) / lowerWidth, 2.0)) / Math.Pow(lowerWidth, 2.0) +
                                2.0 * upperIntensity * (upperTime - xInnerRight) * Math.Exp(-Math.Pow((xInnerRight - upperTime) / upperWidth, 2.0)) / Math.Pow(upperWidth, 2.0);
                            // Otherwise the pair is split if the slopes fall then rise. Falling at
                            // the inner left probe also splits it when the sum there is below the
                            // upper peak's own height or the lower apex sum is below the upper
                            // apex sum; rising at the inner right probe is treated the same way
                            // with the roles swapped.
                            if (!(derivative0 >= 0) || !(derivative1 <= 0))
                            {
                                if ((derivative0 < 0) && (derivative1 > 0))
                                {
                                    okay = false;
                                }
                                else if ((derivative0 < 0) && (yInnerLeft < upperIntensity))
                                {
                                    okay = false;
                                }
                                else if ((derivative0 < 0) && (yLowerApex < yUpperApex))
                                {
                                    okay = false;
                                }
                                else if ((derivative1 > 0) && (yInnerRight < lowerIntensity))
                                {
                                    okay = false;
                                }
                                else if ((derivative1 > 0) && (yUpperApex < yLowerApex))
                                {
                                    okay = false;
                                }
                            }
                            // A clear dip below both apexes means separate peaks
                            if ((0.98 * yLowerApex) > yInnerLeft && (0.98 * yUpperApex) > yInnerLeft)
                            {
                                okay = false;
                            }
                            // Each probe splits the pair when it lies more than 2% below both apex
                            // sums: with apex sums 100 and 80, a probe at 78 splits because 98 and
                            // 78.4 both exceed it, while 79 does not.
                            if ((0.98 * yLowerApex) > yOuterLeft && (0.98 * yUpperApex) > yOuterLeft)
                            {
                                okay = false;
                            }
                            if ((0.98 * yLowerApex) > yInnerRight && (0.98 * yUpperApex) > yInnerRight)
                            {
                                okay = false;
                            }
                            if ((0.98 * yLowerApex) > yOuterRight && (0.98 * yUpperApex) > yOuterRight)
                            {
                                okay = false;
                            }
                            // sawDescent records that the sum falls at both inner probes or is
                            // lower at the inner right than at the inner left; the next pair reads
                            // it as previousSawDescent.
                            if ((derivative0 <= 0) && (derivative1 <= 0))
                            {
                                sawDescent = true;
                            }
                            if (yInnerLeft > yInnerRight)
                            {
                                sawDescent = true;
                            }
                        }
                    }
                    // Applies only after an accepted pair. If that pair saw a descent and the peak
                    // two before the upper one is clustered, the current pair is split when the
                    // apex sums turn back up or the slope at the inner right probe rises;
                    // derivative1 stays 0 when its branch did not run, so the second test cannot
                    // fire then.
                    if (previousLowerY > 0)
                    {
                        if (previousSawDescent && previousLowerY > previousUpperY && previousLowerY > pairLowerY && pairUpperY > previousUpperY && pairUpperY > pairLowerY && iUpper > 2 && iCluster[iUpper - 2] > -1)
                        {
                            okay = false;
                        }
                        if (previousSawDescent && derivative1 > 0 && iUpper > 2 && iCluster[iUpper - 2] > -1)
                        {
                            okay = false;
                        }
                    }
                    if (!okay)
                    {
                        // A split restarts with the peak just before the failing one as the new
                        // lower peak, but always at least one past the old one: lower 3 failing at
                        // 4 restarts at 4, failing at 7 restarts at 6.
                        iLower = Math.Max(iLower + 1, iUpper - 1);
                        restarted = true;
                        break;
                    }
                    // State is saved only for accepted pairs.
                    previousSawDescent = sawDescent;
                    previousLowerY = pairLowerY;
                    previousUpperY = pairUpperY;
                    // If the lower peak is clustered, the upper one joins its cluster, and a
                    // taller upper peak becomes both the cluster's example and the new lower peak
                    // for the remaining comparisons.
                    if (iCluster[iLower] >= 0)
                    {
                        int yy = iCluster[iLower];
                        iCluster[iUpper] = yy;
                        if (Intensities[iUpper] > Intensities[iBiggestExample[yy]])
                        {  // the upper peak becomes the exemplar of cluster yy and the new lower peak
                            iBiggestExample[yy] = iUpper;
                            iLower = iUpper;
                            lowerTime = upperTime;
                            lowerIntensity = upperIntensity;
                            lowerWidth = upperWidth;
                            lowerRightEdge = upperRightEdge;
                        }
                    }
                    else
                    {
                        // Otherwise the pair opens a new cluster; the taller peak becomes the
                        // example and, if it is the upper one or the heights tie, also the new
                        // lower peak.
                        iCluster[iLower] = iCurrentCluster;
                        iCluster[iUpper] = iCurrentCluster;
                        iCurrentCluster++;
                        if (Intensities[iLower] > Intensities[iUpper])
                        {
                            iBiggestExample.Add(iLower);
                        }
                        else
                        {
                            iBiggestExample.Add(iUpper);
                            iLower = iUpper;
                            lowerTime = upperTime;
                            lowerIntensity = upperIntensity;
                            lowerWidth = upperWidth;
                            lowerRightEdge = upperRightEdge;
                        }
                        // When the lower peak stayed and the upper apex lies at or beyond its
                        // right edge, the scan restarts from the upper peak; after a switch the
                        // lower right edge is the upper peak's own, so no restart happens for
                        // positive widths.
                        if (!(upperTime < lowerRightEdge))
                        {
                            iLower = iUpper;
                            restarted = true;
                            break;
                        }
                    }
                }
                // A scan that ran to the last peak without a split ends the method.
                if (!restarted)
                {
                    return;
                }
            }
        } // end of IdentifyPeaksInClustersPD20

        /// <summary>
        /// Original trimming, used when UseNewTrimOverlapScheme is not checked.
        /// Where neighbouring merged peaks overlap, the gap between their apexes is split in proportion to their areas.
        /// </summary>
        private static void TrimMergedPeakOverlapsPD20(ref ItemCollection<Peak> peaks)
        {
            // Hold the previous merged peak's latest apex, latest right boundary and total area.
            double previousLastApexRT = -1.0;
            double previousRightRT = -1.0;
            double previousArea = 0.0;
            for (int i = 0; i < peaks.Count; i++)
            {
                double firstApexRT = peaks[i].Apex.RetentionTime;
                double leftRT = peaks[i].Left.RetentionTime;
                // This loop finds the earliest apex and earliest left boundary among the peak and
                // its merged peaks; the next loop finds the latest apex and latest right boundary
                // and sums all areas.
                for (int j = 0; j < peaks[i].MergedPeaks.Count; j++)
                {
                    if (peaks[i].MergedPeaks[j].Apex.RetentionTime < firstApexRT)
                    {
                        firstApexRT = peaks[i].MergedPeaks[j].Apex.RetentionTime;
                    }
                    if (peaks[i].MergedPeaks[j].Left.RetentionTime < leftRT)
                    {
                        leftRT = peaks[i].MergedPeaks[j].Left.RetentionTime;
                    }
                }
                double lastApexRT = peaks[i].Apex.RetentionTime;
                double rightRT = peaks[i].Right.RetentionTime;
                double area = peaks[i].Area;
                for (int j = 0; j < peaks[i].MergedPeaks.Count; j++)
                {
                    if (peaks[i].MergedPeaks[j].Apex.RetentionTime > lastApexRT)
                    {
                        lastApexRT = peaks[i].MergedPeaks[j].Apex.RetentionTime;
                    }
                    if (peaks[i].MergedPeaks[j].Right.RetentionTime > rightRT)
                    {
                        rightRT = peaks[i].MergedPeaks[j].Right.RetentionTime;
                    }
                    area += peaks[i].MergedPeaks[j].Area;
                }
                // Only overlapping neighbours, where the previous combined right boundary passes
                // this combined left boundary, are trimmed.
                if (i > 0 && previousRightRT > leftRT)
                {
                    double gap = firstApexRT - previousLastApexRT;
                    // The apex gap is split in proportion to area, and the 0.99 factor leaves 1%
                    // of it unassigned: previous apex 10, first apex 12 and areas 30 and 10 give a
                    // right limit of 10 + 0.99 × 2 × 30/40 = 11.485 and a left limit of 12 - 0.99
                    // × 2 × 10/40 = 11.505.
                    double rightLimit = previousLastApexRT + 0.99 * gap * previousArea / (previousArea + area);
                    Peak tempp = peaks[i - 1];
                    LargeMoleculePeakDetector.SetRightRTs(ref tempp, rightLimit);
                    double leftLimit = firstApexRT - 0.99 * gap * area / (previousArea + area);
                    tempp = peaks[i];
                    LargeMoleculePeakDetector.SetLeftRTs(ref tempp, leftLimit);
                }
                // The untrimmed right boundary and the total area carry over as the previous
                // values for the next peak.
                previousLastApexRT = lastApexRT;
                previousRightRT = rightRT;
                previousArea = area;
            }
        }

        #endregion
    }
}
