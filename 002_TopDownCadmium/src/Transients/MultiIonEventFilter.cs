/*
 * Splits ions whose slope is a whole multiple of a common slope within one m/z region into several
 * single-ion records. FindAndFixMultiIonEvents sorts a copy of the ions by m/z and builds a KDE
 * m/z spectrum. FindMzPeaks cuts that spectrum into index ranges of ions between local minima. For
 * each range, a slope KDE is centroided into slope peaks with fitted widths, and
 * FindMultiIonEvents rewrites matching ions in place and appends extra ions with fresh ion
 * numbers. A separate abstract base picks break points from kinks by distance-limited peak
 * selection and fits a hinge regression through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Cadmium.Kernel;
using TopDown.Cadmium.SpectrumCreation;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium.Transients;


public class MultiIonEventFilter {
    /// <summary>
    /// Grid spacing of the slope KDE, also used to turn a centroided slope back into a grid index.
    /// </summary>
    private double _slopeSampleRate;
    /// <summary>
    /// Multiplied by a fitted slope standard deviation to give window half-widths, both for merging
    /// nearby slope peaks and for multi-ion ranges.
    /// </summary>
    private double _sigmaCutOff;
    /// <summary>
    /// Highest multiple tested; levels run from 2 up to and including this value.
    /// </summary>
    private int _maxMultiIonLevel;
    /// <summary>
    /// Number of unmarked slope peaks per region that serve as base slopes.
    /// </summary>
    private int _topSlopePeaks;
    /// <summary>
    /// Fraction of the highest m/z intensity that a region's maximum must reach to be kept.
    /// </summary>
    private double _peakPercent;
    /// <summary>
    /// Standard deviation of the normal kernel placed on each slope in the slope KDE.
    /// </summary>
    private double _slopeKDEBandwidth;
    /// <summary>
    /// When true, every ion in a multi-ion range gets the base apex slope instead of its own slope
    /// reduced by the base multiples.
    /// </summary>
    private bool _forceToApex;
    /// <summary>
    /// PPM width handed to each binner the m/z KDE creates.
    /// </summary>
    private double _ppm;
    public class Parameters : ParametersBase {
        public static string MzPPM = "MzPPM";
        public static string SlopeSampleRate = "SlopeSampleRate";
        public static string SlopKDEBandwidth = "SlopKDEBandwidth";
        public static string SigmaCutOff = "SigmaCutOff";
        public static string MaxMultiIonLevel = "MaxMultiIonLevel";
        public static string TopSlopePeaks = "TopSlopePeaks";
        public static string MzPeakPickerPercentCutoff = "MzPeakPickerPercentCutoff";
        public static string ForceToApex = "ForceToApex";


        /// <summary>
        /// Default values for each key the constructor reads.
        /// </summary>
        public override void EnsureDefaultValues() {
            SetParameter(MzPPM, 1);
            SetParameter(SlopeSampleRate, 10000);
            SetParameter(SlopKDEBandwidth, 25000);
            SetParameter(SigmaCutOff, 4);
            SetParameter(MaxMultiIonLevel, 8);
            SetParameter(TopSlopePeaks, 1);
            SetParameter(MzPeakPickerPercentCutoff, 0.01);
            SetParameter(ForceToApex, false);
        }
    }

    /// <summary>
    /// Values are copied into fields once, so later changes to the parameters object do not affect
    /// this instance.
    /// </summary>
    public MultiIonEventFilter(Parameters parameters) {
        _ppm = parameters.GetParameter<double>(Parameters.MzPPM);
        _slopeSampleRate = parameters.GetParameter<double>(Parameters.SlopeSampleRate);
        _sigmaCutOff = parameters.GetParameter<double>(Parameters.SigmaCutOff);
        _maxMultiIonLevel = parameters.GetParameter<int>(Parameters.MaxMultiIonLevel);
        _topSlopePeaks = parameters.GetParameter<int>(Parameters.TopSlopePeaks);
        _peakPercent = parameters.GetParameter<double>(Parameters.MzPeakPickerPercentCutoff);
        _slopeKDEBandwidth = parameters.GetParameter<double>(Parameters.SlopKDEBandwidth);
        _forceToApex = parameters.GetParameter<bool>(Parameters.ForceToApex);
    }

    /// <summary>
    /// One region of the m/z spectrum between two minima; IonStartIndex is inclusive and
    /// IonEndIndex exclusive into the m/z-sorted ion copy.
    /// </summary>
    private class mzPeak {
        public mzPeak(double startMz, double endMz, double peakIntensity) {
            StartMz = startMz;
            EndMz = endMz;
            PeakIntensity = peakIntensity;
        }

        public double PeakIntensity { get; set; }
        public double StartMz { get; set; }
        public double EndMz { get; set; }
        public int IonStartIndex { get; set; }
        public int IonEndIndex { get; set; }
    }

    /// <summary>
    /// A centroid of the slope KDE; Stdv stays 0 unless a Gaussian fit is accepted, and
    /// multiIonLevel 0 means no stronger peak has claimed it as a multiple.
    /// </summary>
    private class SlopePeak {
        public int Index { get; set; }
        public double ApexSlope { get; set; }
        public double ApexHeight { get; set; }
        public double Stdv { get; set; }
        public double minSlopeRange { get; set; }
        public double maxSlopeRange { get; set; }
        public int multiIonLevel { get; set; }
    }

    /// <summary>
    /// Returns an empty array at any cancellation checkpoint; otherwise returns the m/z-sorted copy
    /// with rewritten ions, followed by the newly created ions.
    /// </summary>
    public ISingleIon[] FindAndFixMultiIonEvents(ISingleIon[] singleIons
                                               , ParallelOptions po
                                               , Database.I2MS.StoriGroupLoader loader = null
                                               , CancellationToken token = default
                                               , IProgress<double> progress = null) {
        if (token.IsCancellationRequested)
            return Array.Empty<ISingleIon>();
        progress?.Report(0);
        // New ions are numbered upward from the highest existing ion number so they never collide
        // with it; an empty input makes Max throw.
        var maxIonNumber = singleIons.Max(x => x.IonNumber);

        ISingleIon[] spikeMzSpectrum = new ISingleIon[singleIons.Length];
        Array.Copy(singleIons, spikeMzSpectrum, singleIons.Length);
        if (token.IsCancellationRequested)
            return Array.Empty<ISingleIon>();
        // Sorting is required because FindMzPeaks consumes ions in step with the ascending
        // spectrum grid and stores regions as index ranges.
        Array.Sort(spikeMzSpectrum, (i1, i2) => i1.Mz.CompareTo(i2.Mz));

        var binnerFactory = new BinnerFactory(new Func<double, double, double, IBinner>((minMass, maxMass, sigma) => new PPMBinner(_ppm, minMass, maxMass, sigma))); ;
        double massResolution = 140000;
        double fixedMass = 200;
        var bandwidthCalculator = new ResolutionBandwidthCalculator(massResolution, fixedMass);
        var creator = new KdeMassSpectrumCreator(new KdeMassSpectrumCreator.Parameters(), new NormalDistFactory(bandwidthCalculator), binnerFactory, po);
        // The m/z spectrum is built from the sorted copy, so region indices line up with
        // spikeMzSpectrum.
        var mzSpectrum = (IMzIntensityData)creator.CreateMz(spikeMzSpectrum);
        if (token.IsCancellationRequested)
            return Array.Empty<ISingleIon>();
        // Regions are handled in descending maximum intensity, which sets the order in which new
        // ion numbers are handed out.
        var mzPeaks = FindMzPeaks((IMzIntensityData)mzSpectrum, spikeMzSpectrum, _peakPercent)
                        .OrderByDescending(x => x.PeakIntensity)
                        .ToArray();

        Centroider centroider = new Centroider();
        var newIons = new List<ISingleIon>();
        var ionsToUpdate = new List<ISingleIon>();
        bool found = false;
        int index = 0;
        // Visits each region once, reporting progress as the fraction of regions done.
        while (!found && index < mzPeaks.Length) {
            if (token.IsCancellationRequested)
                return Array.Empty<ISingleIon>();
            // The span views the sorted copy itself, so ions rewritten through it replace entries
            // in spikeMzSpectrum.
            var ions = GetIonsFromMzPeak(mzPeaks[index], spikeMzSpectrum);
            // Each region holds at least one ion, so the slope KDE is built over a nonempty set of
            // slopes.
            var slopeSpectrum = CreateKde(ions.ToArray().Select(x => x.Slope).ToArray(), _slopeKDEBandwidth, 1e-7, _slopeSampleRate);
            var slopePeaks = FindSlopeOrderedPeaks(centroider, slopeSpectrum);
            // Reorders only this region's slice by slope; regions are disjoint, so other regions'
            // index ranges stay valid while FindMultiIonEvents scans this slice in ascending
            // slope.
            ions.Sort((ion1, ion2) => ion1.Slope.CompareTo(ion2.Slope));
            FindMultiIonEvents(slopePeaks, ions, newIons, ionsToUpdate, ref maxIonNumber, _topSlopePeaks);
            ++index;
            progress?.Report((double)index / mzPeaks.Length);
        }

        // Persists the extra ions and the rewritten originals only when a loader is supplied.
        if (loader != null) {
            loader.LoadSingleIons(newIons);
            loader.UpdateIons(ionsToUpdate);
        }

        // Appends the new ions after the rewritten copy.
        var correctedMzSpectrum = new ISingleIon[spikeMzSpectrum.Length + newIons.Count];
        Array.Copy(spikeMzSpectrum, correctedMzSpectrum, spikeMzSpectrum.Length);
        Array.Copy(newIons.ToArray(), 0, correctedMzSpectrum, spikeMzSpectrum.Length, newIons.Count);
        progress?.Report(1);
        return correctedMzSpectrum;
    }

    private Span<ISingleIon> GetIonsFromMzPeak(mzPeak peak, ISingleIon[] ions) {
        // Length is End minus Start, since the end index is exclusive.
        return new Span<ISingleIon>(ions, peak.IonStartIndex, peak.IonEndIndex - peak.IonStartIndex);
    }
    /// <summary>
    /// Finds multi-ion events for a group of centroided slope peaks.
    /// To do this it takes all the peaks and their accompanying ions and ranges them by slope.
    /// It then takes the highest ranking slope peak and calculates where it's multi-ion peaks should be based on slope.
    /// It iterates throughout the list of slope sorted ions and finds those that should be multi-ion events.
    /// </summary>
    private int FindMultiIonEvents(IList<SlopePeak> peaks, Span<ISingleIon> mzPeakIons, List<ISingleIon> newIons, List<ISingleIon> ionsToUpdate, ref int MaxIonNumber, int topN = 1) {
        // Level mapped to the open slope interval (min, max) around level times the base apex
        // slope.
        Dictionary<int,Tuple<double, double>> multiIonRanges;
        int multiIonCount = 0;
        int count = 0;
        var foundPeaks = 0;

        // Bases are taken in the caller's order (descending height), skipping peaks already marked
        // as multiples. Example: apex 100, level 3; an ion with slope 310 inside that range
        // becomes three ions of slope 110.
        while (foundPeaks < topN && count < peaks.Count) {
            //If a peak has already been found to be a multi-ion peak it is ignored.
            if(peaks[count].multiIonLevel != 0) {
                ++count;
                continue;
            }
            ++foundPeaks;
            multiIonRanges = GetMultiIonRanges(peaks[count]);
            foreach (int level in multiIonRanges.Keys) {
                var (min, max) = multiIonRanges[level];
                //Mark any slope peaks in the multi-ion definition as multi-ion peaks.
                for (int i = count + 1; i < peaks.Count; ++i) {
                    if (peaks[i].ApexSlope < max && peaks[i].ApexSlope > min) {
                        peaks[i].multiIonLevel = level;
                    }
                }
                //We only want to update single-ion events not multi-ion events
                int j = 0;
                while (j < mzPeakIons.Length && mzPeakIons[j].Slope <= min) ++j;

                // Handles ions with slope in (min, max]; j restarts from zero for each level.
                while (j < mzPeakIons.Length && mzPeakIons[j].Slope <= max) {
                    //While we are updating the ions we need to watch for multi-ion peaks and count them
                    if (level == 2)
                        ++multiIonCount;
                    var ion = mzPeakIons[j];
                    if (!_forceToApex) {
                        // Keeps the original ion number and subtracts (level - 1) base slopes,
                        // e.g. 310 - 2*100 = 110.
                        var newIon = new SingleIon(ion.StoriGroupId, ion.ScanNumber, ion.IonNumber, ion.Mz, ion.Slope - (level - 1) * peaks[count].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, isMultiIonProduct: true);
                        mzPeakIons[j] = newIon;
                        //The SpikeInRawFileCreator will take care of writing ions that have a non null database Id. All else are thrown out
                        ionsToUpdate.Add(newIon);

                        // Adds level - 1 copies, each with a new number from ++MaxIonNumber, so a
                        // level-3 ion ends up as three ions in total.
                        for (int x = 1; x < level; ++x)
                            //These ions are saved in the database. They will not be loaded into spikeInPeaksZ but will be in the raw file and can be queried using a sql query 
                            //joined on the raw file's ion number and scan number
                            newIons.Add(new SingleIon(ion.StoriGroupId, ion.ScanNumber, ++MaxIonNumber, ion.Mz, ion.Slope - (level - 1) * peaks[count].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, isMultiIonProduct: true));
                    }
                    else {
                        // Same splitting, but every resulting ion takes the base apex slope.
                        var newIon = new SingleIon(ion.StoriGroupId, ion.ScanNumber, ion.IonNumber, ion.Mz, peaks[count].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, isMultiIonProduct: true);
                        mzPeakIons[j] = newIon;
                        //The SpikeInRawFileCreator will take care of writing ions that have a non null database Id. All else are thrown out
                        ionsToUpdate.Add(newIon);

                        for (int x = 1; x < level; ++x)
                            //These ions are saved in the database. They will not be loaded into spikeInPeaksZ but will be in the raw file and can be queried using a sql query 
                            //joined on the raw file's ion number and scan number
                            newIons.Add(new SingleIon(ion.StoriGroupId, ion.ScanNumber, ++MaxIonNumber, ion.Mz, peaks[count].ApexSlope, ion.RSquared, ion.TimeOfBirth, ion.TimeOfDeath, isMultiIonProduct: true));
                    }
                    ++j;
                }
            }
            ++count;
        }
        return multiIonCount;
    }

    private Dictionary<int, Tuple<double, double>> GetMultiIonRanges(SlopePeak peak) {
        // Half-width is Stdv * sigma - 1. Example: apex 100, Stdv 5, sigma 4 gives 19, so level 2
        // spans (181, 219). With Stdv 0 the half-width is -1, min exceeds max, and no peak or ion
        // matches.
        var multiIonRanges = new Dictionary<int, Tuple<double, double>>();
        for (int i = 2; i < _maxMultiIonLevel + 1; ++i) {
            multiIonRanges.Add(i, new Tuple<double, double>(peak.ApexSlope * i - (peak.Stdv * _sigmaCutOff - 1), peak.ApexSlope * i + (peak.Stdv * _sigmaCutOff - 1)));
        }

        return multiIonRanges;
    }

    /// <summary>
    /// Fits only the part of the peak above peakHeightWindow times the apex height, walking outward
    /// from Index in both directions.
    /// </summary>
    private void FitPeakToGaussian(SlopePeak peak, IProfileSpectrum profileSpectrum, double peakHeightWindow = 0.2) {
        var apexHeightIndex = peak.Index;
        var apexHeight = peak.ApexHeight;
        var mz = ((IMzIntensityData)profileSpectrum).GetMz();
        var inten = ((IMzIntensityData)profileSpectrum).GetIntensity();

        while (apexHeightIndex < inten.Length && inten[apexHeightIndex] > apexHeight * peakHeightWindow)
            ++apexHeightIndex;

        int start = peak.Index;
        while (start > 0 && inten[start] > apexHeight * peakHeightWindow)
            --start;


        // Points run from start (included) up to apexHeightIndex (excluded).
        var xValues = mz.AsSpan(start, apexHeightIndex - start);
        var yValues = inten.AsSpan(start, apexHeightIndex - start);
        var stdv = FitToGaussian(xValues, yValues);
        // A width is accepted only if stdv * sigma + 1 <= apex / 2. Then each multi-ion half-width
        // stays below half the apex, so ranges of adjacent levels cannot overlap. Example: apex
        // 100000 and sigma 4 require stdv <= 12499.75.
        if (stdv * _sigmaCutOff + 1 > peak.ApexSlope / 2.0)
            return;

        peak.Stdv = stdv;
    }

    private IList<SlopePeak> FindSlopeOrderedPeaks(Centroider centroider, IProfileSpectrum slopeSpectrum) {
        IList<SlopePeak> peaks = new List<SlopePeak>();
        // Centroids positions are slopes, and their intensities are KDE heights.
        var centroidedSpectrum = (IMzIntensityData)centroider.CalculateCentroidData(slopeSpectrum);
        var mz = centroidedSpectrum.GetMz();
        var inten = centroidedSpectrum.GetIntensity();
        for (int i = 0; i < mz.Length; i++) {
            // Converts the centroid slope back to a grid index, rounding toward zero;
            // FitPeakToGaussian starts its walk there.
            SlopePeak peak = new SlopePeak { ApexSlope = mz[i], ApexHeight = inten[i], Index = (int)((mz[i] - ((IMzIntensityData)slopeSpectrum).FirstMz) / _slopeSampleRate) };
            FitPeakToGaussian(peak, slopeSpectrum);
            peaks.Add(peak);
        }
        //This orders the slope peaks by descending peak height, not by descending slope
        var rankedPeaks = peaks.OrderByDescending(x => x.ApexHeight).ToList();
        // Holds lower peaks within ±Stdv * sigma of a surviving higher peak. Suppressed peaks do
        // not suppress others, and a peak with Stdv 0 suppresses nothing because the bounds are
        // strict.
        var countMe = new List<SlopePeak>();
        for (int i = 0; i < rankedPeaks.Count(); i++) {
            if (!countMe.Contains(rankedPeaks[i])) {
                double minSlopeRange = rankedPeaks[i].ApexSlope - (rankedPeaks[i].Stdv * _sigmaCutOff);
                double maxSlopeRange = rankedPeaks[i].ApexSlope + (rankedPeaks[i].Stdv * _sigmaCutOff);

                for (int j = i + 1; j < rankedPeaks.Count(); j++) {
                    if (rankedPeaks[j].ApexSlope < maxSlopeRange && rankedPeaks[j].ApexSlope > minSlopeRange) {
                        countMe.Add(rankedPeaks[j]);
                    }
                }
            }
        }
        foreach (var x in countMe)
            rankedPeaks.Remove(x);

        return rankedPeaks;
    }

    /// <summary>
    /// A minimum is a drop followed by a flat run that then rises. Each region runs from the
    /// previous minimum to this one and owns the ions with m/z up to it.
    /// </summary>
    private ICollection<mzPeak> FindMzPeaks(IMzIntensityData mzSpectrum, ISingleIon[] ions, double peakPickingFilterPercent = 0.01) {
        var mz = mzSpectrum.GetMz();
        var inten = mzSpectrum.GetIntensity();

        var peaks = new List<mzPeak>();
        // Example: highest intensity 500 with 0.01 gives a cutoff of 5.
        var peakPickingFilterCutoff = inten.Max() * peakPickingFilterPercent;
        int start = 0;
        var ionsWereSkipped = 0;
        for (int i = 1; i < mz.Length - 1; i++) {
            if (inten[i - 1] > inten[i] && inten[i] <= inten[i + 1]) {
                var end = i + 1;
                while (end < mz.Length && inten[i] == inten[end])
                    ++end;

                if (end < mz.Length && inten[i] < inten[end]) {
                    var mzSpikeIons = new List<ISingleIon>();
                    int ionStart = ionsWereSkipped;
                    // Ions are consumed in m/z order up to this minimum and belong to the region
                    // running from the previous minimum to this one. Ions past the last minimum
                    // form the final region, after the loop.
                    while (ions[ionsWereSkipped].Mz <= mz[i])
                        mzSpikeIons.Add(ions[ionsWereSkipped++]);

                    if (mzSpikeIons.Count > 0) {
                        var max = 0.0;
                        for (int j = start; j <= i; ++j)
                            if (inten[j] > max)
                                max = inten[j];
                        // Regions under the cutoff still consume their ions, so those ions are
                        // never examined for multi-ion events.
                        if (max >= peakPickingFilterCutoff)
                            peaks.Add(new mzPeak(mz[start], mz[end], max) { IonStartIndex = ionStart, IonEndIndex = ionsWereSkipped });
                    }
                    // The next region starts at this minimum, so adjacent regions share the
                    // boundary grid point.
                    start = i;
                }
            }
        }
        // Ions past the last minimum form a final region reaching to the last grid point.
        if (ionsWereSkipped < ions.Length) {
            var max = 0.0;
            for (int j = start; j < mz.Length; ++j)
                if (inten[j] > max)
                    max = inten[j];
            if (max >= peakPickingFilterCutoff)
                peaks.Add(new mzPeak(mz[start], mz[mz.Length - 1], max) { IonStartIndex = ionsWereSkipped, IonEndIndex = ions.Length });
        }
        return peaks;
    }

    /// <summary>
    /// Fits a parabola to the log of the intensities, since the log of a Gaussian is quadratic with
    /// leading coefficient -1/(2σ²). Zero intensities give infinite logs and are dropped.
    /// </summary>
    private double FitToGaussian(Span<double> xValues, Span<double> yValues) {
        var xs = new List<double>();
        var ys = new List<double>();
        for (int i = 0; i < xValues.Length; ++i) {
            double y = Math.Log(yValues[i]);
            if (!double.IsInfinity(y)) {
                xs.Add(xValues[i]);
                ys.Add(y);
            }
        }
        try {
            //Quadratic regression is a least squares fit to y = Ax^2 + BX + C
            var regression = MathNet.Numerics.Polynomial.Fit(xs.ToArray(), ys.ToArray(), 2);

            var A = regression.Coefficients[2];
            var B = regression.Coefficients[1];
            var C = regression.Coefficients[0];

            //This is a mere algebraic transformation of y = Ax^2 + BX + C ==> y = Ae^[-1 * {[x - (-1 * B/(2*A))]^2/(2*((-1)(2A)^-1)^2)}]
            var mean = -1 * (B / (2 * A));
            var apexHeight = Math.Exp(regression.Evaluate(mean));
            // The width comes from the curvature A only; sqrt(-ln2 / A) needs A < 0 for a real
            // result.
            var stdv = 2 * Math.Sqrt(-(Math.Log(2) / A)) / 2.634;
            return stdv;
        } catch { //if the caluclation is trying to take the sqrt a negative number, return a 0 standard deviation
            // Any exception from the fit yields 0.
            return 0;
        }
    }

    /// <summary>
    /// Sums a normal kernel per value on an evenly spaced grid and returns null for null or empty
    /// input.
    /// </summary>
    private IProfileSpectrum CreateKde(double[] data, double stdDev, double cutoff, double sampleRate) {
        if (!data.IsNotNullAndAny())
            return null;
        var minMass = data.Min();
        var maxMass = data.Max();
        // Example: slopes 0 to 95000 at rate 10000 give 10.5, truncated to 10 points, grid 0 to
        // 90000.
        var totalPeakPoints = ((maxMass - minMass) / sampleRate) + 1;
        var x = new double[(int)totalPeakPoints];
        var y = new double[(int)totalPeakPoints];

        // Fills the grid positions.
        Parallel.For(0, (int)totalPeakPoints, i => {
            var mass = minMass + i * sampleRate;
            x[i] = mass;
        });

        // Each value's kernel is added outward from its truncated grid index until the density
        // falls below the cutoff; the atomic add keeps parallel writes to shared y entries from
        // being lost.
        Parallel.For(0, data.Length, j => {
            var PeakShape = new MathNet.Numerics.Distributions.Normal(data[j], stdDev);
            var observedIndex = (int)((data[j] - minMass) / sampleRate);
            int i = observedIndex;
            // The left walk includes the observed index itself, so the right walk starts one past
            // it.
            while (i >= 0) {
                var intensityAT = PeakShape.Density(x[i]);
                if (intensityAT < cutoff)
                    break;
                Utility.AtomicDoubleAdd(ref y[i], intensityAT);
                --i;
            }
            i = observedIndex + 1;
            while (i < x.Length) {
                var intensityAT = PeakShape.Density(x[i]);
                if (intensityAT < cutoff)
                    break;
                Utility.AtomicDoubleAdd(ref y[i], intensityAT);
                ++i;
            }
        });

        return new ProfileSpectrum(x, y);
    }
}
/// <summary>
/// Performs a piecewise linaer fit using Chat.FastPiecewiseLinearFitting.
/// I made the minut adjustment of creating a Kinker class that allows for dependency injection and testability
/// </summary>
public abstract class PieceWiseFitBase {
    protected int _hw;
    /// <summary>
    /// Minimum index spacing between selected break points.
    /// </summary>
    protected int _distance;
    /// <summary>
    /// Lower and upper bounds on how many breaks are returned.
    /// </summary>
    protected int _min_breaks;
    protected int _max_breaks;
    /// <summary>
    /// Supplies (index, value) kinks for a curve.
    /// </summary>
    protected Kinker _kinker;
    public abstract Tuple<double[], double[], int[]> piecewise_fit(double[] y, int kinkLength, bool endpoints = true);
    /// <summary>
    /// Takes kinks ranked by absolute value, keeps those that are distance-separated local maxima
    /// of a dense kink array, and returns up to numBreaks of them in ascending index order.
    /// </summary>
    protected IList<int> get_break_points(Span<float> y, int kinkLength) {
        float maxValue = float.MinValue;
        for (int i = 0; i < y.Length; ++i) {
            if (y[i] > maxValue)
                maxValue = y[i];
        }
        // The curve maximum is passed to the kinker alongside the curve and kink length.
        var kinks = _kinker.GetKinks(y, maxValue, kinkLength)
                           .Select(x => new Tuple<int, float>(x.Item1, Math.Abs(x.Item2)))
                           .OrderByDescending(x => x.Item2)
                           .ToArray();
        if (kinks.IsNotNullAndAny()) {
            float[] kinksNew = new float[y.Length];
            foreach (var kink in kinks) {
                var (index, peak) = kink;
                kinksNew[index] = peak;
            }

            int[] peaks = find_peaks(kinksNew, _distance);

            // Clamps the number of peaks between the bounds. Example: 5 peaks, max 3, min 2 gives
            // 3; fewer qualifying peaks than the minimum still yields only that many breaks.
            var numBreaks = Math.Max(Math.Min(peaks.Length, _max_breaks), _min_breaks);
            var breaks = new List<int>();
            foreach (var kink in kinks) {
                var (index, _) = kink;
                if (peaks.Contains(index)) {
                    breaks.Add(index);
                }

                if (breaks.Count == numBreaks)
                    break;
            }
            breaks.Sort();
            return breaks;
        }
        // With no kinks, there are no breaks.
        return Array.Empty<int>();
    }

    //https://scikit-image.org/docs/dev/api/skimage.feature.html#skimage.feature.peak_local_max

    private int[] find_peaks(float[] a, float distance) {
        // Only the plateau midpoints are used; their heights drive the distance filter.
        var (indices, _, _) = _local_maxima_1d(a);
        var dx = indices.Select(x => a[x]).ToArray();
        return _select_by_peak_distance(indices, dx, distance);
    }

    /// <summary>
    /// A maximum is a strict rise, an optional flat run, then a strict fall; the first and last
    /// points are never maxima. Example: plateau at 4 to 6 gives middle 5.
    /// </summary>
    private Tuple<int[], int[], int[]> _local_maxima_1d(float[] x) {
        List<int> middle = new List<int>(x.Length);
        List<int> start = new List<int>(x.Length);
        List<int> end = new List<int>(x.Length);
        for (int i = 1, len = x.Length - 1; i < len; ++i) {
            if (x[i - 1] < x[i]) {
                var j = i + 1;
                while (j < len && x[j] == x[i])
                    ++j;
                if (x[j] < x[i]) {
                    start.Add(i);
                    end.Add(j - 1);
                    middle.Add((i + j - 1) / 2);
                    // Jumps past the plateau so it is not examined again.
                    i = j;
                }
            }
        }


        return new Tuple<int[], int[], int[]>(middle.ToArray(), start.ToArray(), end.ToArray());
    }

    /// <summary>
    /// Keeps the highest peaks and drops any lower peak closer than the rounded-up distance.
    /// Example: distance 2.5 becomes 3, so peaks at 10 and 12 keep only the higher one. peaks must
    /// be ascending for the outward walks to stop correctly.
    /// </summary>
    private int[] _select_by_peak_distance(int[] peaks, float[] peakValues, float distance) {
        var peakCount = peaks.Length;

        var distanceCeiling = MathF.Ceiling(distance);

        bool[] keep = Enumerable.Repeat(true, peakCount).ToArray();
        int[] order = Enumerable.Range(0, peakCount).ToArray();
        // Sorts the values and permutes order with them, so order lists peak positions from lowest
        // to highest value.
        Array.Sort(peakValues, order);

        //Find maximum peaks within a distance and eliminate peaks within that distance.
        for (int i = peakCount - 1; i > -1; --i) {
            var j = order[i];
            // Already dropped peaks do not remove their neighbours.
            if (keep[j]) {
                var k = j - 1;
                while (0 <= k && peaks[j] - peaks[k] < distanceCeiling) {
                    keep[k] = false;
                    --k;
                }
                k = j + 1;
                while (k < peakCount && peaks[k] - peaks[j] < distanceCeiling) {
                    keep[k] = false;
                    ++k;
                }
            }
        }

        List<int> finalIndices = new List<int>();
        for (int i = 0; i < peakCount; ++i)
            if (keep[i])
                finalIndices.Add(peaks[i]);
        return finalIndices.ToArray();
    }

    /// <summary>
    /// Least squares over a hinge basis: breaks[0] and the last break bound the fit, and interior
    /// breaks add hinge columns. No extra intercept is added because the matrix already has a
    /// column of ones.
    /// </summary>
    protected (double[], double[]) fit_with_breaks(int[] x, double[] y, int[] breaks) {

        var beta = MathNet.Numerics.LinearRegression.MultipleRegression.NormalEquations(assemble_regression_matrix(breaks, x), y, false);
        // Fitted values at the breaks define one line per segment. Example: breaks [0,10,20] give
        // columns 1, x and max(x-10,0), three coefficients and two segments.
        var valuesAtBreaks = predict(beta, breaks);
        double[] slopes = new double[beta.Length - 1];
        for (int i = 0; i < valuesAtBreaks.Length - 1; ++i) {
            slopes[i] = (valuesAtBreaks[i + 1] - valuesAtBreaks[i]) / (breaks[i + 1] - breaks[i]);
        }
        double[] intercepts = new double[beta.Length - 1];
        for (int i = 0; i < intercepts.Length; ++i) {
            intercepts[i] = valuesAtBreaks[i] - slopes[i] * breaks[i];
        }

        return (slopes, intercepts);
    }

    private double[] predict(double[] beta, int[] breaks) {
        // Evaluates the fitted model at each break position.
        var matrix = assemble_regression_matrix(breaks, breaks);
        double[] ds = new double[breaks.Length];
        for (int i = 0; i < matrix.Length; ++i) {
            for (int j = 0; j < matrix[i].Length; ++j) {
                ds[i] += matrix[i][j] * beta[j];
            }
        }
        return ds;
    }

    private double[][] assemble_regression_matrix(int[] breaks, int[] x) {
        double[][] dan = new double[x.Length][];
        for (int i = 0; i < x.Length; ++i) {
            // One column per break: constant, x, then one hinge per interior break, so breaks
            // needs at least two entries.
            dan[i] = new double[breaks.Length];
            dan[i][0] = 1;
            dan[i][1] = x[i];
            for (int j = 0; j < breaks.Length - 2; ++j) {
                // Hinges are strictly past the break, so a point exactly on a break gets 0.
                if (x[i] > breaks[j + 1])
                    dan[i][j + 2] = x[i] - breaks[j + 1];
                else
                    dan[i][j + 2] = 0;
            }
        }
        return dan;
    }
}
