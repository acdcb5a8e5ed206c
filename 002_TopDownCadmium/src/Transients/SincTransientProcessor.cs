/*
 * Turns each peak of a transient into a single-ion record by fitting a sinc shape to its
 * interpolated spectrum, and drops peaks that fail any of several thresholds. ProcessTransient
 * reads all settings once, then hands each peak to GetSingleIon. GetSingleIon builds a
 * SincModelInterpolated, interpolates the peak's FT section with the shared KernelInterpolator,
 * and fits it. The fit finds the 2/π crossing points of the main lobe, regresses the unwrapped
 * phase against sample offset, and derives birth time, death time, slope and a residual.
 * KernelInterpolator.BuildKernel must run before any interpolation, and
 * CreateInterpolatedFTsection must run before getSincIon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Intrinsics;
using System.Runtime.Intrinsics.X86;

namespace TopDown.Cadmium.Transients
{
    public class SincTransientProcessor : ITransientProcessor
    {
        private Parameters _parameters;
        /// <summary>
        /// May be null; every use goes through ?., so threshold failures are then simply not
        /// counted.
        /// </summary>
        private ThresholdAggregator _aggregator;
        /// <summary>
        /// Shared by every peak this processor handles; its kernel rows must already be built, as
        /// the static BuildKernel does.
        /// </summary>
        private KernelInterpolator _kernel;

        public SincTransientProcessor(Parameters parameters, KernelInterpolator kernel, ThresholdAggregator aggregator = null)
        {
            _parameters = parameters;
            _kernel = kernel;
            _aggregator = aggregator;
        }


        /// <summary>
        /// Turns the lazy per-peak sequence into a list, so all peaks are processed before this
        /// call returns.
        /// </summary>
        public IReadOnlyCollection<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo, ParallelOptions po, CancellationToken token = default, IProgress<double> progress = null)
            => ProcessTransient(storiGroupId, transientInfo).ToList();

        /// <summary>
        /// Builds the kernel from the same Density setting that GetSingleIon later uses to scale
        /// indices, so the two agree when both read the same Parameters.
        /// </summary>
        public static KernelInterpolator BuildKernel(Parameters parameters)
        {
            var density = parameters.GetParameter<int>(Parameters.Density);
            var kernelSize = parameters.GetParameter<int>(Parameters.KernelSize);
            var vectorize = parameters.GetParameter<bool>(Parameters.Vectorize);
            var kernel = new KernelInterpolator(density, kernelSize, vectorize);
            kernel.BuildKernel();
            return kernel;
        }

        /// <summary>
        /// An iterator: nothing here, including the parameter reads, runs until the caller starts
        /// enumerating, and peaks that fail a threshold are skipped rather than yielded as null.
        /// </summary>
        public IEnumerable<ISingleIon> ProcessTransient(int storiGroupId, TransientInfo transientInfo)
        {
            var minTimeOfDeath = _parameters.GetParameter<double>(Parameters.MinimumTimeOfDeath);
            var maxTimeOfBirth = _parameters.GetParameter<double>(Parameters.MaximumTimeOfBirth);
            var resiWidth = _parameters.GetParameter<double>(Parameters.ResiWidth);
            var useIntergral = _parameters.GetParameter<bool>(Parameters.UseIntergral);
            var maxPeakWidth = _parameters.GetParameter<int>(Parameters.MaxPeakWidth);
            var density = _parameters.GetParameter<int>(Parameters.Density);
            var durationThreshold = _parameters.GetParameter<double>(Parameters.DurationThreshold);
            var r2Treshold = _parameters.GetParameter<double>(Parameters.RThreshold);
            var residualThreshold = _parameters.GetParameter<double>(Parameters.ResidualThreshold);
            var minSlope = _parameters.GetParameter<double>(Parameters.SlopeThreshold);


            for (int i = 0; i < transientInfo.Peaks.Count; i++)
            {
                var peak = transientInfo.Peaks[i];
                var singleIon = GetSingleIon(storiGroupId, peak, transientInfo, minTimeOfDeath, maxTimeOfBirth, resiWidth, useIntergral, maxPeakWidth, density, durationThreshold, r2Treshold, minSlope, residualThreshold);
                if (singleIon != null)
                {
                    yield return singleIon;
                }
            }

        }

        /// <summary>
        /// Fits one peak and applies the cutoffs in a fixed order (duration, R², residual, time of
        /// death, time of birth, slope); the first failure is counted once and yields null.
        /// </summary>
        private ISingleIon GetSingleIon(int storiGroupId, FTPeak peak, TransientInfo transientInfo, double minTimeOfDeath, double maxTimeOfBirth, double resiWidth, bool useIntergral, int maxPeakWidth, int density, double durationThreshold, double rTreshold, double minSlope, double residualThreshold)
        {
            // The peak-width limit is given in original bins and scaled to interpolated samples,
            // e.g. 10 bins at density 10 is a 100-sample search limit.
            var sm1 = new SincModelInterpolated(peak.FTSection, _kernel, resiWidth, useIntergral, maxPeakWidth * density, density);
            sm1.CreateInterpolatedFTsection();
            // DeltaFrequencyKhz times 1000 is the bin spacing in Hz; getSincIon divides it by the
            // density to get Hz per interpolated sample.
            var sinc = sm1.getSincIon(transientInfo.DeltaFrequencyKhz * 1000);
            if (sinc == null) return null;

            // Without a known injection time the inverse injection time defaults to 1.
            var singleIon = new SincIon(storiGroupId, transientInfo.ScanNumber, peak.IonNumber, peak.Mz, sinc.Slope, sinc.PhaseR2, sinc.ToB, sinc.ToD, inverseInjectionTime: transientInfo.InjectionTimeInSeconds.HasValue ? 1d / transientInfo.InjectionTimeInSeconds.Value : 1d);
            // Clamping a negative birth time to zero shortens the measured duration and always
            // passes the time-of-birth check when that limit is non-negative.
            if (sinc.ToB < 0)
                sinc.ToB = 0;
            // The duration limit is a fraction of the acquisition time, e.g. 0.42 × 0.5 s requires
            // ToD − ToB of at least 0.21 s.
            if (sinc.ToD - sinc.ToB < durationThreshold * transientInfo.AcquisitionTime)
            {
                _aggregator?.Increment(ThresholdEvent.FailedMinimumDuration, singleIon, 1);
                return null;
            }
            if (sinc.PhaseR2 < rTreshold)
            {
                _aggregator?.Increment(ThresholdEvent.FailedRSquaredCutoff, singleIon, 1);
                return null;
            }
            if (sinc.Residual > residualThreshold)
            {
                _aggregator?.Increment(ThresholdEvent.FailedRSquaredCutoff, singleIon, 1);
                return null;
            }
            if (sinc.ToD < minTimeOfDeath)
            {
                _aggregator?.Increment(ThresholdEvent.FailedMinimumTimeOfDeath, singleIon, 1);
                return null;
            }
            if (sinc.ToB > maxTimeOfBirth)
            {
                _aggregator?.Increment(ThresholdEvent.FailedMaximumTimeOfBirth, singleIon, 1);
                return null;
            }
            // Slope must be strictly positive even with the default threshold of 0.
            if (sinc.Slope < minSlope || sinc.Slope <= 0d)
            {
                _aggregator?.Increment(ThresholdEvent.FailedMinimumSlope, singleIon, 1);
                return null;
            }
            return singleIon;
        }



        public class Parameters : ParametersBase
        {
            /// <summary>
            /// Defaults used when a setting is not supplied; Density and KernelSize here also feed
            /// KernelInterpolator through BuildKernel.
            /// </summary>
            public override void EnsureDefaultValues()
            {
                SetParameter(RThreshold, 0.9);
                SetParameter(DurationThreshold, 0.42);
                SetParameter(MinimumTimeOfDeath, 0.2);
                SetParameter(MaximumTimeOfBirth, 0.1);
                SetParameter(SlopeThreshold, 0d);
                SetParameter(ResiWidth, 1);
                SetParameter(UseIntergral, false);
                SetParameter(MaxPeakWidth, 10);
                SetParameter(Density, 10);
                SetParameter(ResidualThreshold, 0.2);
                SetParameter(Vectorize, true);
                SetParameter(KernelSize, 64);
            }

            [Description("SECRET")]
            public static string ResiWidth = "ResiWidth";

            [Description("SECRET")]
            public static string UseIntergral = "UseIntergral";

            [Description("SECRET")]
            public static string MaxPeakWidth = "MaxPeakWidth";

            [Description("SECRET")]
            public static string Density = "Density";

            [Description("The maximum residual cutoff.")]
            public static string ResidualThreshold = "ResidualThreshold";

            [Description("The minimum R2 cutoff.")]
            public static string RThreshold = "RThreshold";

            [Description("An ions signal should last longer than this duration (ratio of transient length 0-1).")]
            public static string DurationThreshold = "DurationThreshold";

            [Description("An ions signal should end past this point")]
            public static string MinimumTimeOfDeath = "MinimumTimeOfDeath";

            [Description("An ions signal should start before this point")]
            public static string MaximumTimeOfBirth = "MaximumTimeOfBirth";

            [Description("The minimum slope. If a slope is below this, it’s considered to be 0, or it’s charge undeterminable.")]
            public static string SlopeThreshold = "SlopeThreshold";

            [Description("Apply vectorization optimizations if processor is capable of running the Sse41 instruction set.")]
            public static string Vectorize = "Vectorize";

            [Description("SECRET")]
            public static string KernelSize = "KernelSize";

        }

        /// <summary>
        /// Per-peak sinc model. The constructor only stores its inputs. CreateInterpolatedFTsection
        /// must run first because every later method reads InterpolatedSection. The crossing pair,
        /// wavelength and centre are computed on demand and feed both the phase regression and the
        /// residual.
        /// </summary>
        internal class SincModelInterpolated
        {
            FTSection _originalftSection;
            double _resiWidth;
            bool _useIntergral;
            int _max_sinc_peak_width;
            int _density;
            KernelInterpolator _interpolator;

            internal FTSection InterpolatedSection { get; set; }
            /// <summary>
            /// Length reported by the interpolator; the bounds checks and residual window are
            /// clamped against it.
            /// </summary>
            int interpolatedSectionLength { get; set; }

            internal SincModelInterpolated(FTSection fTSection, KernelInterpolator interpolator, double resiWidth = 1, bool useIntergral = false, int max_sinc_peak_width = 10, int density = 10)
            {
                _originalftSection = new FTSection(fTSection.Section, fTSection.ApexIndex);
                _resiWidth = resiWidth;
                _useIntergral = useIntergral;
                _max_sinc_peak_width = max_sinc_peak_width;
                _density = density;
                _interpolator = interpolator;
            }

            /// <summary>
            /// Apex position and complex value in the interpolated section, as chosen by
            /// CreateInterpolatedFTsection.
            /// </summary>
            private (int, Complex) TrueApex => new((int)InterpolatedSection.ApexIndex, InterpolatedSection.Section[(int)InterpolatedSection.ApexIndex]);

            Tuple<double, double> _almostHalfX;
            /// <summary>
            /// Finds the fractional positions left and right of the apex where the magnitude falls
            /// below 2/π of the apex. That is the value of the normalized sinc at ±0.5, so the pair
            /// spans half the main-lobe width. Example: apex magnitude 10 gives a threshold of
            /// about 6.366. Returns null if the search window leaves the section, if no sample
            /// drops below the threshold within the width limit, or if a crossing is negative or
            /// the pair is inverted.
            /// </summary>
            private Tuple<double, double> GetAlmostHalfX()
            {
                if (_almostHalfX != null) return _almostHalfX;
                var (trueApexIndex, trueApex) = TrueApex;
                int apexIndex = trueApexIndex;
                // 2/π equals sin(π/2)/(π/2), the height of the normalized sinc half a unit from
                // its centre.
                double maxY = Complex.Abs(trueApex) * 2.0 / Math.PI;
                if (apexIndex - _max_sinc_peak_width < 0 || apexIndex + _max_sinc_peak_width > interpolatedSectionLength)
                {
                    return null;
                }
                int? HI = default;
                for (int i = apexIndex; i < apexIndex + _max_sinc_peak_width + 1; ++i)
                {
                    if (InterpolatedSection.Section[i].Magnitude < maxY)
                    {
                        HI = i;
                        break;
                    }
                }
                if (!HI.HasValue)
                {
                    return null;
                }
                // The upper crossing is interpolated between HI−1 (still above the threshold) and
                // HI (the first sample below it).
                double HI_f = weightedMean(HI.Value - 1, HI.Value, InterpolatedSection.Section[HI.Value - 1].Magnitude, InterpolatedSection.Section[HI.Value].Magnitude, maxY);
                int? LO = null;
                for (int i = apexIndex; i > apexIndex - _max_sinc_peak_width; --i)
                {
                    if (InterpolatedSection.Section[i].Magnitude < maxY)
                    {
                        LO = i;
                        break;
                    }
                }
                if (!LO.HasValue)
                {
                    return null;
                }
                // The crossing is interpolated between LO+1 (above the threshold) and LO, mirroring
                // the upper side.
                double LO_f = weightedMean(LO.Value + 1, LO.Value, InterpolatedSection.Section[LO.Value + 1].Magnitude, InterpolatedSection.Section[LO.Value].Magnitude, maxY);
                if (HI_f < 0 | LO_f < 0)
                {
                    return null;
                }
                if (HI_f - LO_f < 0.0)
                {
                    return null;
                }
                return new Tuple<double, double>(LO_f, HI_f);
            }

            double? _wavelength;
            /// <summary>
            /// The 2/π crossings sit at sinc argument ±0.5, so doubling their distance gives the
            /// full argument range ±1, the zero-to-zero lobe width. Example: LO 95.5 and HI 105.5
            /// give wavelength 20 and centre 100.5. Returns null when no crossing pair exists, and
            /// fills _midX as a side effect.
            /// </summary>
            private double? GetWavelength()
            {
                if (_wavelength == null)
                {
                    var pair = GetAlmostHalfX();
                    if (pair == null) return null;
                    _wavelength = 2 * (pair.Item2 - pair.Item1);
                    _midX = 0.5 * (pair.Item2 + pair.Item1);
                }

                return _wavelength.Value;
            }

            double? _midX;
            /// <summary>
            /// Lobe centre halfway between the two crossings, computed together with the
            /// wavelength. It assumes a crossing pair exists, which getSincIon checks before
            /// anything reads it.
            /// </summary>
            public double MidX
            {
                get
                {
                    if (_midX == null)
                    {
                        var pair = GetAlmostHalfX();
                        _wavelength = 2 * (pair.Item2 - pair.Item1);
                        _midX = 0.5 * (pair.Item2 + pair.Item1);
                    }
                    return _midX.Value;
                }
            }

            class RegressionResult
            {
                public double Slope { get; set; }
                public double Intercept { get; set; }
                public double RValue { get; set; }
            }

            /// <summary>
            /// Fits a straight line of unwrapped phase against sample offset from the apex. Fewer
            /// than two points give null. RValue is the correlation between fitted and observed
            /// phases, and the caller squares it into PhaseR2.
            /// </summary>
            private RegressionResult GetAngleRegression()
            {

                var anglePair = GetAngles();
                if (anglePair == null || anglePair.Item1.Length < 2) return null;

                var (intercept, slope) = MathNet.Numerics.LinearRegression.SimpleRegression.Fit(anglePair.Item1, anglePair.Item2);

                var fittedValues = new double[anglePair.Item1.Length];
                for (int i = 0; i < fittedValues.Length; i++)
                {
                    fittedValues[i] = anglePair.Item1[i] * slope + intercept;
                }

                var rValue = GoodnessOfFit.R(fittedValues, anglePair.Item2);
                return new RegressionResult { Intercept = intercept, RValue = rValue, Slope = slope };
            }

            /// <summary>
            /// Samples the phase at every integer index from truncated LO to truncated HI. The
            /// crossings are non-negative, so the casts round down. Example: LO 95.5 and HI 105.5
            /// with apex 100 give 11 points at offsets −5..5. The phase is taken from the
            /// conjugate, which negates it, and is then unwrapped.
            /// </summary>
            private Tuple<double[], double[]> GetAngles()
            {
                var pair = GetAlmostHalfX();
                if (pair == null) return null;


                var (LO, HI) = pair;
                var (trueApexIndex, _) = TrueApex;
                double[] X = new double[(long)HI - (long)LO + 1];
                for (int i = (int)LO; i <= (int)HI; ++i)
                {
                    X[i - (int)LO] = (i - trueApexIndex);
                }

                // The range end is exclusive, so HI+1 keeps HI and the phases line up one-to-one
                // with X.
                var inRangeComplexArray = InterpolatedSection.Section[new System.Range((int)LO, (int)HI + 1)];
                var phases = new double[inRangeComplexArray.Length];
                for (int i = 0; i < inRangeComplexArray.Length; ++i)
                {
                    phases[i] = Complex.Conjugate(inRangeComplexArray[i]).Phase;
                }


                // Unwraps in place: when a step jumps by more than π, this sample and every later
                // one shift by +2π or −2π, whichever lands closer to the previous value. Example:
                // previous 3.0 and current −3.1 jump 6.1, so +2π is added, giving about 3.18.
                var last = phases[0];
                var pi2 = 2 * Math.PI;
                for (int i = 1; i < phases.Length; ++i)
                {
                    var x = phases[i];
                    if (Math.Abs(x - last) > Math.PI)
                    {
                        var y = x + pi2;
                        var z = x - pi2;
                        if (Math.Abs(y - last) < Math.Abs(z - last))
                        {
                            for (int j = i; j < phases.Length; ++j)
                            {
                                phases[j] += pi2;
                            }
                        }
                        else
                        {
                            for (int j = i; j < phases.Length; ++j)
                            {
                                phases[j] -= pi2;
                            }
                        }
                    }
                    last = phases[i];
                }
                return new Tuple<double[], double[]>(X, phases);
            }

            /// <summary>
            /// Compares the sinc model with the measured magnitudes over the window centre ±
            /// resiWidth wavelengths, clamped to the section. Example: centre 100.5, wavelength 20,
            /// width 1 gives indices 80..120. With the integral option the result is the mean
            /// absolute difference divided by the apex magnitude. Otherwise it is the cosine
            /// distance between square roots of model and data, so 0 means identical shape.
            /// </summary>
            public double GetResidual()
            {
                double residual = 0.0;
                var (_, trueApex) = TrueApex;
                var midX = MidX;
                int lowerIndex = (int)(midX - _resiWidth * GetWavelength());
                int upperIndex = (int)(midX + _resiWidth * GetWavelength());
                lowerIndex = Math.Max(0, lowerIndex);
                upperIndex = Math.Min(interpolatedSectionLength - 1, upperIndex);

                var model = Model(lowerIndex, upperIndex);
                if (_useIntergral)
                {
                    for (int i = lowerIndex; i <= upperIndex; ++i)
                        residual += Math.Abs(Math.Abs(model[i - lowerIndex]) - InterpolatedSection.Section[i].Magnitude);
                    residual /= (model.Length * trueApex.Magnitude);
                }
                else
                {
                    var model_sqrt = new double[model.Length];
                    var exp_sqrt = new double[model.Length];
                    for (int i = 0; i < model.Length; ++i)
                    {
                        model_sqrt[i] = Math.Sqrt(Math.Abs(model[i]));
                        exp_sqrt[i] = Math.Sqrt(InterpolatedSection.Section[lowerIndex + i].Magnitude);
                    }

                    residual = Distance.Cosine(model_sqrt, exp_sqrt);
                }
                return residual;
            }



            /// <summary>
            /// Evaluates the normalized sinc scaled to the apex magnitude. Index x+start equal to
            /// MidX gives the full apex height, and the zeros lie half a wavelength either side.
            /// </summary>
            private double[] Model(int start, int end)
            {
                var model = new double[end - start + 1];
                for (int x = 0; x < model.Length; ++x)
                {
                    var (_, trueApex) = TrueApex;
                    model[x] = Complex.Abs(trueApex) * MathNet.Numerics.Trig.Sinc(2 * (x + start - MidX) / GetWavelength().Value);
                }

                return model;
            }

            /// <summary>
            /// Linear interpolation of where the line through (x1,y1) and (x2,y2) reaches ym.
            /// Example: (5,8), (6,4), ym 6 gives 5.5; with y1 7 it gives 16/3 ≈ 5.33.
            /// </summary>
            private double weightedMean(int x1, int x2, double y1, double y2, double ym)
            {
                double d1 = y1 - ym;
                double d2 = ym - y2;
                return (d2 * x1 + d1 * x2) / (d1 + d2);
            }

            /// <summary>
            /// Interpolated index m corresponds to original position LO + m/density, because output
            /// i of kernel row k is stored at density·i + k and is centred on original sample i +
            /// LO. The original apex is mapped across and then refined to the strongest sample
            /// within one original bin either side. Example: apex 40, LO 32, density 10 gives 80,
            /// and samples 70..90 are searched.
            /// </summary>
            internal void CreateInterpolatedFTsection()
            {
                var (LO, HI, newSection, newSectionLength) = _interpolator.Interpolate(_originalftSection.Section);
                var section = newSection;
                interpolatedSectionLength = newSectionLength;


                var apexIndex = _originalftSection.ApexIndex;
                // An apex within half a kernel of either end has no interpolated counterpart, so
                // the peak is rejected with an exception.
                if (apexIndex <= LO | apexIndex >= HI) throw new Exception("apex position out of range");
                var apexIndexHighRes = (apexIndex - LO) * _density;

                var pos = Math.Max(0, (int)(apexIndexHighRes - _density));

                var indexPos = GetMaxIndex(section, pos, pos + 2 * _density);

                InterpolatedSection = new FTSection(section, indexPos);
            }

            /// <summary>
            /// Divides by the density and adds the offset, e.g. 1000 Hz per bin at density 10 gives
            /// 100 Hz per interpolated sample.
            /// </summary>
            private double Scale(double x, double offset = 0d) => (offset + x / _density);

            /// <summary>
            /// Returns null when no lobe crossing pair exists or the phase regression fails;
            /// otherwise it returns the full fit.
            /// </summary>
            internal SincIonInfo getSincIon(double binHz)
            {
                var offset = (0u);
                var unifiedFrequency = Scale(binHz, offset);
                if (GetAlmostHalfX() == null) return null;
                return getIonShiftInfo(unifiedFrequency);
            }

            /// <summary>
            /// Apex magnitude divided by the ion's duration in seconds.
            /// </summary>
            private double getSlope(double hz)
            {
                var (_, trueApex) = TrueApex;
                var ionDuration = GetIonDuration(hz);
                return Complex.Abs(trueApex) / ionDuration;
            }

            /// <summary>
            /// wavelength·hz is the lobe width in Hz, and the duration is 2 over that. Example: 20
            /// samples at 100 Hz gives 2000 Hz and 0.001 s.
            /// </summary>
            private double GetIonDuration(double hz) => 2 / (GetWavelength().Value * hz);

            /// <summary>
            /// The phase slope in radians per sample, divided by 2π times Hz per sample, gives the
            /// centre time of the ion signal. Birth and death lie half a duration either side.
            /// Example: slope 0.0628, 100 Hz, duration 0.001 s gives a centre of 0.0001 s, ToB
            /// −0.0004 and ToD 0.0006.
            /// </summary>
            private SincIonInfo getIonShiftInfo(double hz)
            {
                var regressionResult = GetAngleRegression();
                if (regressionResult == null) return null;

                var slope = getSlope(hz);

                var rotationalMove = regressionResult.Slope / (2 * Math.PI * hz);
                var offset = GetIonDuration(hz) / 2;
                var toB = rotationalMove - offset;
                var toD = rotationalMove + offset;
                var phase = -regressionResult.Intercept;
                var r = regressionResult.RValue;
                return new SincIonInfo(slope, toB, toD, phase, r * r, GetResidual());
            }

            /// <summary>
            /// Plain fit result; ToB stays settable because GetSingleIon clamps it.
            /// </summary>
            public class SincIonInfo
            {
                public SincIonInfo(double slope, double toB, double toD, double phase, double phaseR2, double residual)
                {
                    ToB = toB;
                    ToD = toD;
                    Phase = phase;
                    PhaseR2 = phaseR2;
                    Slope = slope;
                    Residual = residual;
                }
                public double ToB { get; set; }
                public double ToD { get; set; }
                public double Phase { get; set; }
                public double PhaseR2 { get; set; }
                public double Residual { get; set; }
                public double Slope { get; set; }
            }

            /// <summary>
            /// Scans startIndex..endIndex inclusive and keeps the first strictly largest magnitude;
            /// if every magnitude in the range is zero the result stays 0.
            /// </summary>
            int GetMaxIndex(Complex[] interpolatedSection, int startIndex, int endIndex)
            {
                int index = 0;
                double maxAbs = 0d;
                for (int i = startIndex; i < endIndex + 1; ++i)
                {
                    double magnitude = Complex.Abs(interpolatedSection[i]);
                    if (magnitude > maxAbs)
                    {
                        index = i;
                        maxAbs = magnitude;
                    }

                }

                return index;
            }


        }
        /// <summary>
        /// Immutable result record apart from Phase, RSquared and IsMultiIonProduct; Phase is not
        /// set by this constructor, and FrequencyCorrectionMzDistance is always null.
        /// </summary>
        internal class SincIon : ISingleIon, IMzSlope, IHasMz
        {
            public SincIon(int storiGroupId, int scanNumber, int ionNumber, double mz, double slope, double? rSquared = null, double? timeOfBirth = null, double? timeOfDeath = null, bool isMultiIonProduct = false, double inverseInjectionTime = 1)
            {
                StoriGroupId = storiGroupId;
                ScanNumber = scanNumber;
                IonNumber = ionNumber;
                Mz = mz;
                Slope = slope;
                TimeOfBirth = timeOfBirth;
                TimeOfDeath = timeOfDeath;
                RSquared = rSquared;
                IsMultiIonProduct = isMultiIonProduct;
                InverseInjectionTimeSeconds = inverseInjectionTime;
            }
            public double Phase { get; set; }

            public int StoriGroupId { get; }
            public int ScanNumber { get; }
            public int IonNumber { get; }
            public double Mz { get; }
            public double Slope { get; }
            public double? TimeOfBirth { get; }
            public double? TimeOfDeath { get; }

            public double? RSquared { get; set; }
            public bool IsMultiIonProduct { get; set; }
            public double InverseInjectionTimeSeconds { get; }
            public double? FrequencyCorrectionMzDistance => null;
        }




        /// <summary>
        /// Holds density rows of interpolation weights and applies each row as a valid-mode
        /// convolution over a complex section. The outputs are interleaved so consecutive elements
        /// step by 1/density of an original bin.
        /// </summary>
        public class KernelInterpolator
        {
            const double TwoPi = 2 * Math.PI;
            readonly int _density;
            readonly int _kernelSize;
            readonly int _halfSize;
            public Complex[][] _kernel;
            bool _vectorize;

            public KernelInterpolator(int density = 10, int kernelSize = 64, bool vectorize = true)
            {
                _density = density;
                // Forces an odd size so the kernel has a centre tap, e.g. 64 becomes 65 with half
                // size 32, and 65 stays 65.
                _kernelSize = 2 * (kernelSize / 2) + 1;
                _halfSize = _kernelSize / 2;
                _vectorize = vectorize;
            }

            /// <summary>
            /// Row i weights the neighbour at offset j by beta[i]/(xs[i]+j). At xs[0] = 0 beta is
            /// zero, so row 0 is zero except its centre, which would divide by zero and is set to
            /// 1; row 0 therefore reproduces the original sample.
            /// </summary>
            internal void BuildKernel()
            {
                var kernel = new Complex[_density][];
                var xs = LinSpace(0.0, 1.0, _density);
                var tp_eps = xs.Select(x => x * TwoPi).ToArray();
                var beta = GetBeta(tp_eps);
                for (int i = 0; i < kernel.GetLength(0); i++)
                {
                    kernel[i] = new Complex[_kernelSize];
                    for (int j = -_halfSize; j <= _halfSize; j++)
                    {
                        // Entries are stored in reverse order of j, so the forward sliding dot
                        // product in the convolve methods applies offset j to the matching
                        // neighbour.
                        kernel[i][_kernelSize - (j + _halfSize) - 1] = beta[i] / (float)(xs[i] + j);
                    }
                }
                kernel[0][_halfSize] = new Complex(1, 0f);
                _kernel = kernel;
            }

            /// <summary>
            /// Each output position i is centred on original sample i + halfSize, so the returned
            /// bounds are the first and last original indices with full kernel support. Example:
            /// 100 samples and a 65-tap kernel give 36 centres, 360 values at density 10, and
            /// bounds 32 and 68. The section must be at least as long as the kernel, or the length
            /// is negative and allocating the array throws.
            /// </summary>
            internal Tuple<int, int, Complex[], int> Interpolate(Span<Complex> Section)
            {
                int nLarger = (Section.Length - _kernelSize + 1) * _kernel.Length;
                Complex[] flatTranspose = new Complex[nLarger];

                if (_vectorize)
                {
                    // Two packed copies of the section, built with start arguments 0 and 1, which
                    // the vector path alternates between.
                    var l0 = VectorUtility.ConvertToVectorPairs(Section, (float)0, 0).AsSpan();
                    var l1 = VectorUtility.ConvertToVectorPairs(Section, (float)0, 1).AsSpan();
                    for (int i = 0; i < _density; ++i)
                    {
                        DirectValidConvolveVectors(l0, l1, _kernel[i], Section.Length, i, flatTranspose);
                    }
                }
                else
                {
                    for (int i = 0; i < _density; ++i)
                    {
                        DirectValidConvolve(Section, _kernel[i], i, flatTranspose);
                    }
                }

                return new Tuple<int, int, Complex[], int>(_halfSize, Section.Length - _halfSize, flatTranspose, nLarger);
            }


            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void DirectValidConvolve(Span<Complex> larger, Span<Complex> smaller, int kernelIndex, Complex[] flatTranspose)
            {
                // Accumulates into slots that start at zero in the freshly allocated array,
                // writing output i of this row at density·i + kernelIndex.
                int convolveLength = larger.Length - smaller.Length + 1;
                for (int i = 0; i < convolveLength; ++i)
                {
                    for (int j = 0; j < smaller.Length; ++j)
                    {
                        flatTranspose[_density * i + kernelIndex] += larger[i + j] * smaller[j];
                    }
                }
            }


            /// <summary>
            /// A Vector128&lt;float&gt; holds four floats, i.e. two complex values as float pairs.
            /// Output i reads vector i/2, from l0 for even i and from l1 for odd i, so each output
            /// starts at its own complex sample.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void DirectValidConvolveVectors(Span<Vector128<float>> l0, Span<Vector128<float>> l1, Span<Complex> smaller, int sectionLength, int kernelIndex, Complex[] flatTranspose)
            {
                int convolveLength = sectionLength - smaller.Length + 1;
                var smallerV = VectorUtility.ConvertToVectorPairs(smaller, (float)0, 0);
                var larger = l0;
                for (int i = 0; i < convolveLength; ++i)
                {
                    int index = i / 2;
                    flatTranspose[_density * i + kernelIndex] = VectorUtility.DotProductComplex2(larger.Slice(index, smallerV.Length), smallerV);
                    if (larger == l0)
                    {
                        larger = l1;
                    }
                    else
                    {
                        larger = l0;
                    }
                }
            }

            /// <summary>
            /// Builds the per-row weight factor: real part sin(2πε) and imaginary part cos(2πε) −
            /// 1, both divided by 2π and computed in float precision.
            /// </summary>
            private Complex[] GetBeta(double[] tp_eps)
            {
                var beta = new Complex[tp_eps.Length];
                for (int i = 0; i < tp_eps.Length; ++i)
                {
                    float imaginary = (float)Math.Sin(tp_eps[i]);
                    float real = 1f - (float)Math.Cos(tp_eps[i]);
                    beta[i] = new Complex(imaginary, -real) / (float)TwoPi;
                }
                return beta;
            }

            /// <summary>
            /// Excludes the end point, e.g. 0..1 with length 10 gives 0, 0.1, …, 0.9, so the rows
            /// cover one original bin without repeating the next sample.
            /// </summary>
            private double[] LinSpace(double start, double end, int length)
            {
                var result = new double[length];
                var delta = (end - start) / length;
                for (int i = 0; i < result.Length; ++i)
                {
                    result[i] = start + i * delta;
                }

                return result;
            }
        }

    }
}
