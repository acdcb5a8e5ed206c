/*
 * Assigns a charge to each ion by building a kernel density spectrum over all ion m/z values,
 * cutting it at its local minima into peaks, and giving every ion in a peak the same charge. For
 * each peak, the ions' slopes are turned into a second density curve and centroided, and the apex
 * of the tallest slope peak is used; if no slope peak is found, the mean slope of the peak's ions
 * is used instead. That slope is divided by the slope of a line through the origin fitted to mean
 * slope against charge from the charge data, then rounded. The m/z spectrum creator is built on
 * the first Assign call if none was supplied, and is kept for later calls. Peaks are handled in
 * parallel and results go into a concurrent bag, so the output order is not fixed.
 */
using MathNet.Numerics;
using System.Collections.Concurrent;
using System.ComponentModel;
using MathNet.Numerics.Distributions;
using TopDown.Cadmium.SpectrumCreation;
using TopDown.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;
using TopDown.Cadmium.Kernel;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics;
using Utility = TopDown.Tools.Utility;

namespace TopDown.Cadmium.ChargeAssignment
{
    public class KdeChargeAssigner : IChargeAssigner
    {
        private readonly ParallelOptions _po;
        private IChargeData _chargeData;
        private ThresholdAggregator _aggregator;
        private Parameters _parameters;
        /// <summary>
        /// Null when the shorter constructor is used; Assign then fills it with a default creator,
        /// which later calls reuse.
        /// </summary>
        private KdeMassSpectrumCreator? _spectrumCreator;
        private ICentroider _centroider;

        /// <summary>
        /// Leaves the spectrum creator unset, so the first Assign builds one from the m/z sample
        /// rate and resolution weight parameters.
        /// </summary>
        public KdeChargeAssigner(Parameters parameters, IChargeData chargeData, ICentroider centroider, ParallelOptions po, ThresholdAggregator? aggregator = null)
        {
            _po = po;
            _chargeData = chargeData;
            _aggregator = aggregator;
            _parameters = parameters;
            _centroider = centroider;
        }

        public KdeChargeAssigner(Parameters parameters, IChargeData chargeData, ICentroider centroider, KdeMassSpectrumCreator spectrumCreator, ParallelOptions po, ThresholdAggregator? aggregator = null)
        {
            _po = po;
            _chargeData = chargeData;
            _aggregator = aggregator;
            _parameters = parameters;
            _spectrumCreator = spectrumCreator;
            _centroider = centroider;
        }

        /// <summary>
        /// The static strings are the keys used to read values from the parameter store; the
        /// Description attributes document them.
        /// </summary>
        public class Parameters : ParametersBase
        {
            [Description("The bandwidth for slope KDE creation.")]
            public static string SlopeBandwidth = nameof(SlopeBandwidth);

            [Description("The sample rate for slope KDE generation.")]
            public static string SlopeSampleRate = nameof(SlopeSampleRate);

            [Description("The sample rate for mz KDE generation.")]
            public static string MzSampleRate = nameof(MzSampleRate);

            [Description("The weighting on the mz resolution based KDE.")]
            public static string ResolutionWeight = nameof(ResolutionWeight);

            [Description("The number of sigma used to filter slope peaks.")]
            public static string SlopeSigmaCutoff = nameof(SlopeSigmaCutoff);

            /// <summary>
            /// Defaults: slope bandwidth 25000 and slope sample rate 10000, both in slope units,
            /// resolution weight 10, m/z sample rate 0.025 and a slope cutoff of 4 sigma.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(Parameters.SlopeBandwidth, 25000);
                SetParameter(Parameters.SlopeSampleRate, 10000);
                SetParameter(Parameters.ResolutionWeight, 10);
                SetParameter(Parameters.MzSampleRate, 0.025);
                SetParameter(Parameters.SlopeSigmaCutoff, 4);
            }
        }

        /// <summary>
        /// Each ion gets the charge of the m/z peak it lies in; the ions past the spectrum's last
        /// minimum form its last peak.
        /// </summary>
        public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> ions, CancellationToken token = default(CancellationToken), IProgress<double>? progress = null)
        {
            // The slope sample rate is read as an int, and it sets both the slope density grid
            // spacing and the index arithmetic in the slope peak search.
            var sampleRate = _parameters.GetParameter<double>(Parameters.MzSampleRate);
            var slopeSampleRate = _parameters.GetParameter<int>(Parameters.SlopeSampleRate);
            var bandwidth = _parameters.GetParameter<double>(Parameters.SlopeBandwidth);
            var weight = _parameters.GetParameter<double>(Parameters.ResolutionWeight);
            var slopeCV = _parameters.GetParameter<double>(Parameters.SlopeSigmaCutoff);
            // The regression is computed once per call, and every peak uses it.
            var chargeFinder = new ChargeFinder(_chargeData);

            // Create Mz KDE.
            if (_spectrumCreator == null)
                _spectrumCreator = GetDefaultSpectrumCreator(sampleRate, weight, _po);
            // A single density spectrum over all ions; its minima later set the peak borders.
            var mzSpec = _spectrumCreator.CreateMz(ions.ToArray());

            // Find the peaks, and their individual slopes.
            MzPeakInfo[] peaks = FindMzPeaks(mzSpec, ions);

            var chargeAssignedIons = new ConcurrentBag<IChargeAssignedIon>();
            // At least 1, so the modulo below never divides by zero; for example, 250 ions give a
            // batch of 2 and 50 ions give 1.
            var progressBatch = Math.Max(ions.Count, 100) / 100;
            Parallel.For(0, peaks.Length, i =>
            {
                var peak = peaks[i];
                // The slope bandwidth becomes the standard deviation of each ion's normal kernel,
                // and grid points whose density is below 0.0001 are not added.
                var slopeSpectrum = CreateKde(peak.IonsInPeak.Select(x => x.Slope).ToArray(), bandwidth, .0001, slopeSampleRate, _po);
                double? slope = null;
                if (slopeSpectrum != null)
                    slope = FindSlopeOrderedPeaks(_centroider, slopeSpectrum, slopeSampleRate, slopeCV).FirstOrDefault()?.ApexSlope;
                if (slope == null)
                    slope = peak.IonsInPeak.Average(x => x.Slope);
                // Rounds slope divided by the regression slope; see the charge finder below.
                int charge = chargeFinder.ChargeFromSlope((double)slope);
                foreach (var ion in peak.IonsInPeak)
                {
                    // Every ion in the peak gets the same charge.
                    chargeAssignedIons.Add(new WrappingChargeAssignedIon(ion, charge, 1, 1));
                }

                if(progress != null && i % progressBatch == 0)
                {
                    progress.Report((double)i / ions.Count);
                }
            });

            progress?.Report(1);
            return chargeAssignedIons;
        }

        /// <summary>
        /// Centroids the slope density curve into peaks, fits a width to each, sorts them by height
        /// from tallest down, and removes any lower peak whose apex lies strictly inside a taller
        /// kept peak's apex ± Stdv × slopeCV.
        /// </summary>
        private static IList<SlopePeak> FindSlopeOrderedPeaks(ICentroider centroider, IProfileSpectrum slopeSpectrum, int slopeSampleRate, double slopeCV)
        {
            IList<SlopePeak> peaks = new List<SlopePeak>();
            var centroidData = centroider.CalculateCentroidData(slopeSpectrum);
            var centroidedMzs = centroidData.GetMz();
            var centroidedIntensities = centroidData.GetIntensity();
            for (int i = 0; i < centroidedMzs.Length; i++)
            {
                // The centroider's m/z values are slopes here. Index is the grid sample at or
                // below the apex; for example, a first sample at 100000, an apex at 135000 and a
                // rate of 10000 give index 3.
                var peak = new SlopePeak
                {
                    ApexSlope = centroidedMzs[i],
                    ApexHeight = centroidedIntensities[i],
                    Index = (int)((centroidedMzs[i] - slopeSpectrum.FirstMz) / slopeSampleRate)
                };
                // Sets Stdv only if the fit is accepted; otherwise Stdv stays 0, and the range
                // built from it is empty, so that peak removes no others.
                FitPeakToGaussian(peak, slopeSpectrum, slopeCV);
                peaks.Add(peak);
            }

            var retVal = peaks.OrderByDescending(x => x.ApexHeight).ToList();
            var itemsToRemove = new List<SlopePeak>();
            // A peak already marked for removal is skipped, so it cannot remove further peaks. The
            // tallest peak is never removed.
            for (var peakInd = 0; peakInd < retVal.Count(); peakInd++)
            {
                if (itemsToRemove.Contains(retVal[peakInd]))
                    continue;
                // For example, an apex of 300000 with a Stdv of 20000 and a cutoff of 4 gives the
                // open range 220000 to 380000.
                var lowRange = retVal[peakInd].ApexSlope - (retVal[peakInd].Stdv * slopeCV);
                var highRange = retVal[peakInd].ApexSlope + (retVal[peakInd].Stdv * slopeCV);
                for (var scanPeakInd = peakInd + 1; scanPeakInd < retVal.Count(); scanPeakInd++)
                {
                    if (retVal[scanPeakInd].ApexSlope < highRange && retVal[scanPeakInd].ApexSlope > lowRange)
                    {
                        itemsToRemove.Add(retVal[scanPeakInd]);
                    }
                }
            }

            foreach (var item in itemsToRemove)
            {
                retVal.Remove(item);
            }

            return retVal;
        }

        /// <summary>
        /// Fits a Gaussian to the samples around the apex whose intensity is above peakHeightWindow
        /// times the apex height, and stores the fitted standard deviation in the peak unless the
        /// fit counts as an outlier.
        /// </summary>
        private static void FitPeakToGaussian(SlopePeak peak, IProfileSpectrum profileSpectrum,
            double peakHeightWindow = .2, double slopeCv = 4)
        {
            var sampleCounter = peak.Index;
            var peakHeight = peak.ApexHeight;
            var xArr = profileSpectrum.GetMz();
            var yArr = profileSpectrum.GetIntensity();
            // sampleCounter stops on the first sample at or below the threshold, or at the array
            // end, and serves as the exclusive end of the slice.
            while (sampleCounter < yArr.Length && yArr[sampleCounter] > peakHeight * peakHeightWindow)
                sampleCounter++;
            int startSample = peak.Index;
            while (startSample > 0 && yArr[startSample] > peakHeight * peakHeightWindow)
                startSample--;
            // The left walk stops on the first sample at or below the threshold, or at index 0,
            // and that sample is included.
            var xSpan = xArr.AsSpan().Slice(startSample, sampleCounter - startSample);
            var ySpan = yArr.AsSpan().Slice(startSample, sampleCounter - startSample);

            var stdv = FitToGaussian(xSpan, ySpan);
            // Rejects widths that are large relative to the apex; with slopeCv 4 and an apex of
            // 300000, stdv must be at most about 37500.
            if (stdv * slopeCv + 1 > peak.ApexSlope / 2) // This is considered an outlier.
                return;
            peak.Stdv = stdv;
        }


        /// <summary>
        /// Fits ln(y) = a·x² + b·x + c. For a Gaussian, a = −1/(2σ²), so sqrt(−ln2/a) is the half
        /// width at half maximum, and twice it is the full width at half maximum.
        /// </summary>
        private static double FitToGaussian(Span<double> xValues, Span<double> yValues)
        {
            var xVal = new List<double>();
            var yVal = new List<double>();
            for (var i = 0; i < xValues.Length; i++)
            {
                // Zero intensities give an infinite log and are dropped from the fit.
                var yLog = Math.Log(yValues[i]);
                if (!double.IsInfinity(yLog))
                {
                    xVal.Add(xValues[i]);
                    yVal.Add(yLog);
                }
            }

            try
            {
                // If the quadratic fit throws, the catch returns a width of 0.
                var polynomial = Polynomial.Fit(xVal.ToArray(), yVal.ToArray(), 2, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
                var a = polynomial.Coefficients[2];
                var b = polynomial.Coefficients[1];
                var c = polynomial.Coefficients[0];

                var s = -1.0 * (b / (2.0 * a));

                var h = Math.Exp(polynomial.Evaluate(s));

                // Worked example: σ = 10000 gives a = −5e−9 and a denominator of about 11774; 2 ×
                // 11774 / 2.634 ≈ 8940.
                var denominator = Math.Sqrt(-Math.Log(2.0) / a);
                var stdv = 2 * denominator / 2.634;
                return stdv;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns null for null or empty data. Otherwise it sums a normal density for each value
        /// onto an even grid from the minimum value, with step sampleRate.
        /// </summary>
        private static IProfileSpectrum? CreateKde(double[] data, double stdDev, double cutoff, double sampleRate, ParallelOptions po)
        {
            if (!data.IsNotNullAndAny())
                return null;
            var min = data.Min();
            // For example, slopes 100000 and 135000 at a rate of 10000 give 4 samples, 100000 to
            // 130000; the grid stops at or below the maximum.
            var sampCount = (int)((data.Max() - min) / sampleRate) + 1;
            var xVals = new double[sampCount];
            var yVals = new double[sampCount];
            for (int i = 0; i < sampCount; i++)
            {
                xVals[i] = min + i * sampleRate;
            }

            for (int i = 0; i < data.Length; i++)
            {
                var dist = new Normal(data[i], stdDev);
                // The grid point at or below the value. The kernel is added walking left from it
                // and right from the next point, and each walk stops at the first density below
                // the cutoff.
                var guessInd = (int)((data[i] - min) / sampleRate);
                var xInd = guessInd;
                while (xInd >= 0)
                {
                    var val = dist.Density(xVals[xInd]);
                    if (val < cutoff)
                        break;
                    Utility.AtomicDoubleAdd(ref yVals[xInd--], val);
                }
                xInd = guessInd + 1;
                while (xInd < xVals.Length)
                {
                    var val = dist.Density(xVals[xInd]);
                    if (val < cutoff)
                        break;
                    Utility.AtomicDoubleAdd(ref yVals[xInd++], val);
                }
            }
            return new ProfileSpectrum(xVals, yVals);
        }

        /// <summary>
        /// Builds an m/z density creator whose kernel widths come from a resolution of 140000 at
        /// m/z 200 scaled by the weight, and which samples on a fixed grid of mzSampleRate.
        /// </summary>
        private static KdeMassSpectrumCreator GetDefaultSpectrumCreator(double mzSampleRate, double weight, ParallelOptions po)
        {
            var pro = new KdeMassSpectrumCreator.Parameters();
            var res = 140000.0;
            var massForRes = 200;
            var dist = new ResolutionBandwidthCalculator(res, massForRes, weight);
            var binFactory = new BinnerFactory((minMass, maxMass, cutoffSigma) =>
                new FixedSampleRateBinner(sampleRate: mzSampleRate, minMass: minMass, maxMass: maxMass, cutOffSigma: cutoffSigma));
            var spectrum = new KdeMassSpectrumCreator(pro, new NormalDistFactory(dist), binFactory, po, null);
            return spectrum;
        }

        /// <returns>The start and end Mz for the peaks and the ions in them.</returns>
        private static MzPeakInfo[] FindMzPeaks(IProfileSpectrum mzSpec, IList<ISingleIon> ions)
        {
            // The ions are sorted so that one forward counter can hand them out to peaks in m/z
            // order.
            var ionsSorted = ions.OrderBy(x => x.Mz).ToArray();
            var mzs = mzSpec.GetMz();
            var its = mzSpec.GetIntensity();
            List<MzPeakInfo> peaks = new();

            int lastFoundStart = 0;
            int ionCounter = 0;
            for (int i = 1; i < mzs.Length - 1; i++)
            {
                // A candidate minimum is a sample lower than the one before it and no higher than
                // the one after it; a flat run is then followed to see whether it rises again.
                if (its[i - 1] > its[i] && its[i] <= its[i + 1])
                {
                    var j = i + 1;
                    // For example, intensities 5, 3, 3, 4 make index 1 a minimum: j passes the
                    // equal 3 and reaches 4, which is higher.
                    while (j < mzs.Length && its[i] == its[j])
                    {
                        j++;
                    }

                    // A plateau that runs to the end never rises, so it is no minimum.
                    if (j < mzs.Length && its[i] < its[j])
                    {
                        List<ISingleIon> ionsInPeak = new();
                        // Takes every remaining ion at or below the minimum's m/z, so an ion
                        // exactly on a border goes to the lower peak.
                        while (ionsSorted[ionCounter].Mz <= mzs[i])
                        {
                            ionsInPeak.Add(ionsSorted[ionCounter]);
                            ionCounter++;
                        }

                        // Ions past the last minimum form the final peak, after the loop.
                        if (ionsInPeak.Count > 0)
                        {
                            peaks.Add(new(mzs[lastFoundStart], mzs[i])
                            {
                                IonsInPeak = ionsInPeak
                            });
                        }
                        // The border moves on even when no ions were taken, so the next peak
                        // starts at this minimum.
                        lastFoundStart = i;
                    }
                }
            }
            // Ions above the last minimum form a peak reaching to the last sample; if no minimum
            // was found, this peak holds all ions and starts at the first sample.
            if (ionCounter < ionsSorted.Length)
            {
                peaks.Add(new(mzs[lastFoundStart], mzs[mzs.Length - 1])
                {
                    IonsInPeak = ionsSorted.Skip(ionCounter).ToList()
                });
            }

            return peaks.ToArray();
        }


        /// <summary>
        /// Turns a slope into a charge using the proportion between mean slope and charge in the
        /// charge data.
        /// </summary>
        class ChargeFinder
        {
            private IChargeData _chargeData;
            private double _regSlope;

            public ChargeFinder(IChargeData chargeData)
            {
                _chargeData = chargeData;
                _regSlope = GetRegress();
            }

            private double GetRegress()
            {
                // Least squares through the origin with charge as x and mean slope as y, so the
                // result is slope per unit charge.
                return Fit.LineThroughOrigin(_chargeData.SingleChargeDatas.Select(x => (double)x.Charge).ToArray(), _chargeData.SingleChargeDatas.Select(x => x.Mean).ToArray());
            }

            public int ChargeFromSlope(double slope)
            {
                // For example, a regression slope of 10000 and a slope of 152000 give 15.2, which
                // rounds to 15; Math.Round rounds halves to even, so 14.5 gives 14.
                return (int)Math.Round(Float_z_from_slope(slope));
            }

            private double Float_z_from_slope(double slope)
            {
                return slope / _regSlope;
            }
        }

        /// <summary>
        /// Index is the density grid sample at or below the apex. Stdv stays 0 unless the Gaussian
        /// fit is accepted.
        /// </summary>
        private class SlopePeak
        {
            public int Index { get; set; }
            public double ApexSlope { get; set; }
            public double ApexHeight { get; set; }
            public double Stdv { get; set; }
        }

        /// <summary>
        /// StartMz is the previous minimum, or the first sample; EndMz is this peak's minimum, or
        /// the last sample for the final peak.
        /// </summary>
        private class MzPeakInfo
        {
            public MzPeakInfo(double startMz, double endMz)
            {
                StartMz = startMz;
                EndMz = endMz;
            }

            public double StartMz { get; init; }
            public double EndMz { get; init; }
            public List<ISingleIon> IonsInPeak { get; set; }
        }
    }
}
