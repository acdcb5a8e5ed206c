/*
 * Scores how well a theoretical isotopic envelope matches a centroided spectrum, both for one
 * charge state and across all charge states of one neutral mass. For a single charge,
 * IsThisAFragment collects the spectrum peaks inside the envelope's m/z range. It anchors on the
 * two most intense theoretical peaks to estimate an m/z shift, then matches one experimental peak
 * to each theoretical peak. BestClusterFinder keeps the mutually consistent intensity ratios. A
 * least-squares scalar fitted on that cluster scales the theoretical envelope, which
 * FragmentScorer then compares with the matched intensities. The neutral-mass Validate walks the
 * charges from high to low, passing each window start to the next charge, and scores the
 * concatenated windows once more.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TopDown.Chemistry;
using TopDown.Interfaces;
using TopDown.Tools;
using TopDown.SpectralProcessing.IsotopicValidation;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Thresholds used by IsThisAFragment. MaxPpmError is the ppm tolerance for finding the two
    /// anchor peaks, and SubsPpmError the ppm tolerance for matching the other peaks after the
    /// shift. MinPeakInt is the intensity an anchor must exceed. IntensityClusterTolerance is the
    /// relative spread allowed among the per-peak ratios in BestClusterFinder.
    /// </summary>
    public class IsotopicValidationParameters
    {
        public IsotopicValidationParameters(double maxPpmError, double subsPpmError, double minPeakInt, double intensityClusterTolerance = 0.35)
        {
            MinPeakInt = minPeakInt; 
            SubsPpmError = subsPpmError;
            IntensityClusterTolerance = intensityClusterTolerance;
            MaxPpmError = maxPpmError;
        }

        public double MaxPpmError { get; private set; }
        public double SubsPpmError { get; private set; }
        public double MinPeakInt { get; private set; }
        /// <summary>
        /// Must stay below 1, since BestClusterFinder divides by 1 minus this value; at the default
        /// 0.35 a cluster spans ratios up to about 2.08 times its smallest member.
        /// </summary>
        public double IntensityClusterTolerance { get; private set; }
    }

    /// <summary>
    /// Per-charge-state result; the window peak lists hold one entry per theoretical peak, with
    /// intensity 0 where no experimental peak matched.
    /// </summary>
    public class IsotopicValidationResult
    {
        public IsotopicValidationResult(double fitScalar, double fitScore, double lScore, double sumIntensity, double noise, double signaltoNoise, IMzIntensityData windowExperimentalPeaks, IMzIntensityData windowTheoreticalPeaks, int spectrumWindowStartIndex, double averageMzError, int mostIntenseExperimentalIndex)
        {
            SpectrumWindowStartIndex = spectrumWindowStartIndex;
            AverageMzError = averageMzError;
            MostIntenseExperimentalIndex = mostIntenseExperimentalIndex;
            WindowTheoreticalPeaks1 = windowTheoreticalPeaks;
            WindowExperimentalPeaks = windowExperimentalPeaks;
            SignaltoNoise = signaltoNoise;
            Noise = noise;
            SumIntensity = sumIntensity;
            FitScore = fitScore;
            LScore = lScore;
            FitScalar = fitScalar;
        }

        public bool IsFragment
        {
            get
            {
                // Only a fitted cluster gives a positive scalar; windows that were not scored
                // report 0.
                return FitScalar > 0;
            }
        }

        public double FitScalar { get; private set; }
        public double FitScore { get; private set; }
        public double LScore { get; set; }
        public double SumIntensity { get; private set; }
        public double Noise { get; private set; }
        public double SignaltoNoise { get; private set; }
        public int SpectrumWindowStartIndex { get; private set; }
        public double AverageMzError { get; private set; }
        public int MostIntenseExperimentalIndex { get; private set; }

        public IMzIntensityData WindowExperimentalPeaks { get; private set; }
        public IMzIntensityData WindowTheoreticalPeaks1 { get; private set; }
        public IMzIntensityData WindowTheoreticalPeaks2 { get; private set; }
        public IMzIntensityData WindowTheoreticalPeaksSum { get; private set; }
    }

    public class NeutralMassValidationResult : INeutralMassValidationResult
    {
        public NeutralMassValidationResult(IEnumerable<IsotopicValidationResult> chargeStateResults, double score)
        {
            ChargeStateResults = chargeStateResults;
            Score = score;
        }

        public IEnumerable<IsotopicValidationResult> ChargeStateResults { get; private set; }
        public double Score { get; private set; }
    }

    /// <summary>
    /// IsotopicDistributionQualityValidator checks whether or not isolated isotopic distribution
    /// envelopes match up to a calculated isotopic distribution envelope.
    /// </summary>
    public class IsotopicDistributionQualityValidator : IIsotopicDistributionQualityValidator
    {
        /// <summary>
        /// When true, fitting proceeds even without both anchor peaks, and BestClusterFinder
        /// accepts a one-ratio cluster.
        /// </summary>
        public Boolean ScoreEverything { get; set; }
        public IsotopicValidationResult Validate(ICentroidSpectrumFullData spectrum, ChemicalFormula composition, int charge, IsotopicValidationParameters parameters, int spectrumStartIndex = 0)
        {
            var calc = new Mercury7(1e-26);
            // Builds the charged theoretical distribution from the formula and charge, then scores
            // it through the distribution overload.
            return Validate(spectrum, calc.GenerateChargedIsotopicDistribution(composition, charge), parameters, spectrumStartIndex);
        }

        public IsotopicValidationResult Validate(ICentroidSpectrumFullData spectrum, IChargedIsotopicDistribution theoreticalDistribution, IsotopicValidationParameters parameters, int spectrumStartIndex = 0)
        {
            if (spectrum.Length == 0)
            {
                throw new InvalidDataException("Spectrum must contain data.");
            }
            // Always scores a single non-convoluted envelope; only the first entries of the fit
            // scalar and summed intensity lists are reported.
            var result = IsThisAFragment(spectrum, theoreticalDistribution, null, parameters, theoreticalDistribution.Charge, false, spectrumStartIndex);

            return new IsotopicValidationResult(result.FitScalar[0], result.FitScore, result.LScore, result.SumIntensity[0], result.Noise, result.SignalToNoise,
                result.WindowExperimentalPeaks, result.WindowTheoreticalPeaks1, result.SpectrumWindowStartIndex, result.AverageMzError, result.MostIntenseExperimentalIndex);
        }

        public NeutralMassValidationResult Validate(ICentroidSpectrumFullData spectrum, IIsotopicDistribution isotopicDistribution, IsotopicValidationParameters parameters, int? minCharge = null, int? maxCharge = null)
        {
            // The upper charge pairs the distribution's first mass with the spectrum's first m/z,
            // and the lower charge pairs its last mass with the last m/z; the floor and the
            // ceiling keep both bounds integral and inside the real-valued range.
            int maxChargeState = (int)Math.Floor(Utility.FindCharge(isotopicDistribution.Masses[0], spectrum.FirstMz, true));
            int minChargeState = (int)Math.Ceiling(Utility.FindCharge(isotopicDistribution.Masses[isotopicDistribution.Length - 1], spectrum.LastMz, true));
            // Charge bounds given by the caller narrow the range the spectrum allows (it may leave none).
            maxChargeState = Math.Min(maxChargeState, maxCharge ?? maxChargeState);
            minChargeState = Math.Max(minChargeState, minCharge ?? minChargeState);

            int spectrumStartIndex = 0;
            // The capacity clamps to 0 when the range is empty; then no charge is validated and
            // the final score is computed over empty lists.
            IDictionary<int, IsotopicValidationResult> chargeStateValidationResultMap = new Dictionary<int, IsotopicValidationResult>(Math.Max(0, maxChargeState - minChargeState + 1));
            for (int curChargeState = maxChargeState; curChargeState >= minChargeState; curChargeState--)
            {
                // change the starting index of the experimental spectrum stay away from the most intense peak
                var result = Validate(spectrum, isotopicDistribution.CreateChargedDistribution(curChargeState, true), parameters, spectrumStartIndex);
                // Charges go from high to low, so each envelope lies at higher m/z than the one
                // before and its search starts at the index where the previous window began.
                spectrumStartIndex = result.SpectrumWindowStartIndex;
                chargeStateValidationResultMap.Add(curChargeState, result);
            }

            // score this neutral fragment
            var windowExperimentalIntensities = new List<double>();
            var windowTheoreticalIntensities = new List<double>();
            var noise = new List<double>();
            foreach (var chargeStateResult in chargeStateValidationResultMap.Values)
            {
                windowExperimentalIntensities.AddRange(chargeStateResult.WindowExperimentalPeaks.GetIntensity());
                windowTheoreticalIntensities.AddRange(chargeStateResult.WindowTheoreticalPeaks1.GetIntensity());
                // Noise is repeated once per window peak so that the three lists stay
                // index-aligned for FragmentScorer; each window adds as many entries as its
                // theoretical envelope has peaks.
                noise.AddRange(Enumerable.Repeat(chargeStateResult.Noise, chargeStateResult.WindowExperimentalPeaks.Length));
            }
            // The list overload gives the combined score no line-profile part; per-charge LScore
            // values survive only in the individual results.
            var scoredFragment = FragmentScorer(windowTheoreticalIntensities, windowExperimentalIntensities, noise);

            return new NeutralMassValidationResult(chargeStateValidationResultMap.Values, scoredFragment.FitScore);
        }

        private IsFragmentResult IsThisAFragment(ICentroidSpectrumFullData spectrum, IChargedIsotopicDistribution theoFrag1, 
            IChargedIsotopicDistribution theoFrag2, IsotopicValidationParameters parameters, int charge, bool isConvoluted, int spectrumStartIndex)
        {
            /* This function decides whether or not the fragment exists with a reasonable score.
             * Inputs - The experimental spectrum, the theoretical peaks, the validation parameters
             * and where to start iterating over the spectrum.
             * 
             * Output - the fit of the fragment to the experimental spectrum
             */

            var simulatedSpectrum = new List<double>();
            var expFragmentSimulationPeaksFound = new List<double>();

            // One ratio of matched experimental to theoretical intensity per theoretical peak,
            // filled only when both anchors were found.
            var clusteredPeakScalars = new List<IndexedPeakScalars>();

            double intensityFilterTolerance = parameters.IntensityClusterTolerance;

            // The m/z and intensity of the second most intense theoretical peak, which serves as
            // the second anchor for the m/z shift.
            double mostIntenseExperimentalPeak2Mz = 0;
            double mostIntenseExperimentalPeak2Intensity = 0;
            double mostIntense1Mz = 0;
            double expFragmentScalar2 = 0;
            int expFragmentSimulationPeakIndex = 0;
            double signalToNoise = 0;
            int mostIntenseTheoPeakIndex = 0;
            int mostIntenseTheoPeakIndex2 = 0;
            bool iPeakFound = false;
            bool i2PeakFound = false;
            bool scoreSimulation = false;
            int convolutePreInterval = 0;

            double[] theoreticalMass1 = theoFrag1.GetMz();
            double[] theoreticalIntensity1 = theoFrag1.GetIntensity();
            double[] theoreticalMass2 = null;
            double[] theoreticalIntensity2 = null;
            if (isConvoluted)
            {
                theoreticalMass2 = theoFrag1.GetMz();
                theoreticalIntensity2 = theoFrag1.GetIntensity();
            }
            // For tied maxima the loop keeps the last tied index, and tied peaks are excluded from
            // the second-anchor search. Example: intensities [40, 100, 70, 100] give index 3 as
            // the most intense and index 2 as the second.
            double maxTheoInt1 = GetMaximumIntensity(theoreticalIntensity1);

            if (!isConvoluted)
            {
                for (var i = 0; i < theoreticalMass1.Length; i++)
                {
                    if (maxTheoInt1 == theoreticalIntensity1[i])
                    {
                        mostIntense1Mz = theoreticalMass1[i];
                        mostIntenseTheoPeakIndex = i;
                    }
                    // If every peak ties for the maximum, as in a one-peak envelope, the second
                    // anchor stays at m/z 0 with zero tolerance and never matches, so fitting then
                    // depends on ScoreEverything.
                    if (theoreticalIntensity1[i] != maxTheoInt1)
                    {
                        double intensity = theoreticalIntensity1[i];
                        if (intensity > mostIntenseExperimentalPeak2Intensity)
                        {
                            mostIntenseExperimentalPeak2Mz = theoreticalMass1[i];
                            mostIntenseExperimentalPeak2Intensity = theoreticalIntensity1[i];
                            mostIntenseTheoPeakIndex2 = i;
                        }
                    }
                }
            }
            else
            {
                for (var i = 0; i < theoreticalMass1.Length; i++)
                {
                    if (maxTheoInt1 == theoreticalIntensity1[i])
                    {
                        mostIntense1Mz = theoreticalMass1[i];
                        mostIntenseTheoPeakIndex = i;
                    }
                    // In the convoluted case the second anchor is taken at the first
                    // distribution's apex position, but only past convolutePreInterval.
                    if (i > convolutePreInterval && maxTheoInt1 == theoreticalIntensity1[i])
                    {
                        mostIntenseExperimentalPeak2Mz = theoreticalMass2[i];
                        mostIntenseExperimentalPeak2Intensity = theoreticalIntensity2[i];
                        mostIntenseTheoPeakIndex2 = i;
                    }
                }
            }
            // The window reaches 2/charge m/z beyond each end of the envelope, about two isotope
            // spacings. Example: charge 10 with an envelope from 1000.0 to 1001.5 gives a window
            // from 999.8 to 1001.7.
            double tempEnvelopeMassRange1 = theoreticalMass1[0] - (2.0 / Convert.ToDouble(charge));
            var envelopeMassRange = new List<double> {tempEnvelopeMassRange1, theoreticalMass1[theoreticalMass1.Length - 1] + (2.0 / Convert.ToDouble(charge))};
            var experimentalEnvelopePeaks = new List<double>();
            var experimentalEnvelopeIntensity = new List<double>();
            double noise = 0;
            double baseline = 0;
            double experimentalSignal = 0;

            // Collecting the experimental peaks within the envelope range.
            var experimentalMass = spectrum.Mz;
            var experimentalIntensity = spectrum.Intensity;
            var experimentalNoise = spectrum.Noise;
            var experimentalBaseline = spectrum.Baseline;
            int experimentalLength = spectrum.Length;
            int experimentalTheoPeakFoundIndex = 0;
            double mostIntenseMzError = 0;
            double mostIntenseExperimentalPeak2MzError = 0;
            double mostIntenseExperimentalPeak2FoundIntensity = 0;
            int rangeCount = 0;
            // The start index comes from the previous charge's window and must lie inside the
            // spectrum.
            if (spectrumStartIndex >= experimentalLength) {
                throw new ArgumentException("Index not in range.", "spectrumStartIndex");
            }
            for (var i = spectrumStartIndex; i < experimentalLength; i++)
            {                
                if (experimentalMass[i] > envelopeMassRange[0])
                {
                    // Records the first index past the lower bound, which is reported as
                    // SpectrumWindowStartIndex and starts the next charge's scan.
                    if (rangeCount == 0)
                    {
                        rangeCount = i;
                    }
                    // Only peaks strictly inside the window join the envelope and add to the noise
                    // and baseline sums.
                    if (experimentalMass[i] < envelopeMassRange[1])
                    {                        
                        experimentalEnvelopeIntensity.Add(experimentalIntensity[i]);
                        experimentalEnvelopePeaks.Add(experimentalMass[i]);
                        experimentalTheoPeakFoundIndex++;                        
                        noise += experimentalNoise[i];
                        baseline += experimentalBaseline[i];
                    }
                    // Anchor test: within MaxPpmError ppm of the apex m/z, above MinPeakInt, and
                    // more intense than any earlier candidate. Example: 10 ppm at m/z 1000 allows
                    // 0.01. The first peak beyond the window is still tested before the break.
                    if (Math.Abs(experimentalMass[i] - mostIntense1Mz) < (parameters.MaxPpmError * 0.000001 * mostIntense1Mz) && experimentalIntensity[i] > experimentalSignal && experimentalIntensity[i] > parameters.MinPeakInt)
                    {
                        expFragmentSimulationPeakIndex = i;
                        experimentalSignal = experimentalIntensity[i];
                        mostIntenseMzError = experimentalMass[i] - mostIntense1Mz;
                        iPeakFound = true;
                    }
                    if (Math.Abs(experimentalMass[i] - mostIntenseExperimentalPeak2Mz) < (parameters.MaxPpmError * 0.000001 * mostIntenseExperimentalPeak2Mz) && experimentalIntensity[i] > mostIntenseExperimentalPeak2FoundIntensity && experimentalIntensity[i] > parameters.MinPeakInt)
                    {
                        mostIntenseExperimentalPeak2FoundIntensity = experimentalIntensity[i];
                        mostIntenseExperimentalPeak2MzError = experimentalMass[i] - mostIntenseExperimentalPeak2Mz;
                        i2PeakFound = true;
                    }
                    if (experimentalMass[i] > envelopeMassRange[1])
                    {
                        break;
                    }
                }
            }

            noise = noise / experimentalTheoPeakFoundIndex;
            baseline = baseline / experimentalTheoPeakFoundIndex;
            if (iPeakFound && i2PeakFound)
            {
                // Every theoretical m/z is shifted by the mean of the two anchor errors before
                // matching. Example: errors of +0.004 and +0.002 give +0.003.
                expFragmentScalar2 = (mostIntenseMzError + mostIntenseExperimentalPeak2MzError) / 2;
            }
            else if (ScoreEverything)
            {
                // ScoreEverything takes the shift from the single anchor, or uses no shift, and
                // forces both flags on so that matching and fitting still run.
                if (iPeakFound) {
                    expFragmentScalar2 = mostIntenseMzError;
                } else {
                    expFragmentScalar2 = 0;
                    expFragmentSimulationPeakIndex = spectrumStartIndex;
                }
                iPeakFound = true;
                i2PeakFound = true;
            }

            for (var i = 0; i < theoreticalMass1.Length; i++)
            {
                simulatedSpectrum.Add(theoreticalMass1[i]);
                expFragmentSimulationPeaksFound.Add(0);
                if (iPeakFound && i2PeakFound)
                {

                    // The apex reuses the anchor intensity. Each other peak takes the most intense
                    // envelope peak within SubsPpmError ppm of its shifted m/z, or keeps the
                    // theoretical m/z with intensity 0 if none matches.
                    if (i == mostIntenseTheoPeakIndex)
                    {
                        simulatedSpectrum[i] = theoreticalMass1[i];
                        expFragmentSimulationPeaksFound[i] = experimentalSignal;
                    }
                    else
                    {
                        for (var b = 0; b < experimentalEnvelopeIntensity.Count; b++)
                        {
                            if (Math.Abs(experimentalEnvelopePeaks[b] - (theoreticalMass1[i] + expFragmentScalar2)) < parameters.SubsPpmError * 0.000001 * theoreticalMass1[i] && experimentalEnvelopeIntensity[b] > expFragmentSimulationPeaksFound[i])
                            {
                                simulatedSpectrum[i] = experimentalEnvelopePeaks[b];
                                expFragmentSimulationPeaksFound[i] = experimentalEnvelopeIntensity[b];
                            }
                        }
                    }

                    if (!isConvoluted)
                    {
                        // Unmatched peaks give a ratio of 0, which BestClusterFinder never uses as
                        // a cluster start.
                        clusteredPeakScalars.Add(new IndexedPeakScalars(i, expFragmentSimulationPeaksFound[i] / theoreticalIntensity1[i]));
                    }
                }
            }



            // Fitting a spectrum to a theoretical spectrum
            var fragmentCompositionFound = new List<double>();
            double[] fitScalar = new double[1];
            ScoredFragment scoredFragment = null;
            var deconMinTheoPeaks = new List<double>();
            var deconMaxTheoPeaks = new List<double>();
            var experimentalPeaksFit = new List<double>();
            if (!isConvoluted & iPeakFound & i2PeakFound)
            {
                // Without a cluster, scoreSimulation stays false and the window is reported as not
                // scored.
                var bestCluster = BestClusterFinder(clusteredPeakScalars, intensityFilterTolerance);
                if (bestCluster.IsCluster)
                {
                    scoreSimulation = true;
                    
                    // The scale is fitted on the clustered peaks only, so outlying ratios do not
                    // pull it.
                    fitScalar[0] = SingleVariableOptimizer(theoreticalIntensity1, expFragmentSimulationPeaksFound, bestCluster.ClusterIndexValues);
                    var optimizedTheoreticalSpectrum = new CentroidSpectrum(theoreticalMass1.ToArray(), theoreticalIntensity1.Select(d => d * fitScalar[0]).ToArray(), null, null);

                    // The sampled noise is flat: the same noise and baseline across the whole m/z
                    // range.
                    var expSpec = new CentroidSpectrum(simulatedSpectrum.ToArray(), expFragmentSimulationPeaksFound.ToArray(), null, new SampledNoise(new double[] { 0, double.MaxValue }, new double[] { noise, noise }, new double[] { baseline, baseline }));
                    
                    scoredFragment = FragmentScorer(optimizedTheoreticalSpectrum, expSpec, Enumerable.Repeat(noise, expFragmentSimulationPeaksFound.Count).ToList());
                    experimentalPeaksFit.Add(fitScalar[0]);
                    deconMinTheoPeaks = scoredFragment.FitPeaks;
                    fragmentCompositionFound.Add(scoredFragment.Intensity);
                    // The scaled theoretical apex above baseline, divided by the noise above
                    // baseline.
                    signalToNoise = (maxTheoInt1 * experimentalPeaksFit[0] - baseline) / (noise - baseline);
                }
            }

            if (isConvoluted & iPeakFound & i2PeakFound)
            {
                fragmentCompositionFound.Add(0);
                fragmentCompositionFound.Add(0);
                var fragmentConvoluted = new List<double>();
                scoreSimulation = true;
                // Each scalar is half the observed-to-theoretical ratio at its own anchor, which
                // splits the apex intensity between the two envelopes.
                var fitScalar2 = new double[] { expFragmentSimulationPeaksFound[mostIntenseTheoPeakIndex] / maxTheoInt1 * 0.5, expFragmentSimulationPeaksFound[mostIntenseTheoPeakIndex2] / mostIntenseExperimentalPeak2Intensity * 0.5 };
                fitScalar = fitScalar2;
                experimentalPeaksFit.Add(fitScalar[0]);
                experimentalPeaksFit.Add(fitScalar[1]);
                for (var i = 0; i < theoreticalMass1.Length; i++)
                {
                    fragmentConvoluted.Add(theoreticalIntensity1[i] * fitScalar[0] + theoreticalIntensity2[i] * fitScalar[1]);
                    deconMinTheoPeaks.Add(theoreticalIntensity1[i] * fitScalar[0]);
                    deconMaxTheoPeaks.Add(theoreticalIntensity2[i] * fitScalar[1]);
                    fragmentCompositionFound[0] = fragmentCompositionFound[0] + theoreticalIntensity1[i] * fitScalar[0];
                    fragmentCompositionFound[1] = fragmentCompositionFound[1] + theoreticalIntensity2[i] * fitScalar[1];
                }
                scoredFragment = FragmentScorer(fragmentConvoluted, expFragmentSimulationPeaksFound, Enumerable.Repeat(noise, expFragmentSimulationPeaksFound.Count).ToList());
                signalToNoise = fragmentConvoluted.Max() / noise;
            }
            // A window that was not scored still reports a fit list of [0], FitScore 0 and LScore
            // of positive infinity, so index 0 always exists.
            if (!scoreSimulation)
            {
                fitScalar[0] = 0;
                experimentalPeaksFit.Add(0);
            }

            // The window's experimental peaks are reported one per theoretical peak (0 where none
            // matched), so the neutral-mass score can line them up with the theoretical ones.
            var experimentalEnvelope = new MzIntensityData(simulatedSpectrum.ToArray(), expFragmentSimulationPeaksFound.ToArray());
            IMzIntensityData experimentalIsotopeProfileTheorecital2 = null;
            IMzIntensityData experimentalIsotopeProfileTheorecitalSum = null;
            IsFragmentResult experimentalFit;
            if (scoreSimulation)
            {
                // deconMinTheoPeaks holds FitPeaks from FragmentScorer, that is, the fitted
                // theoretical intensities.
                IMzIntensityData theorecital1 = new MzIntensityData(theoreticalMass1, deconMinTheoPeaks.ToArray());
                if (isConvoluted)
                {
                    experimentalIsotopeProfileTheorecital2 = new MzIntensityData(theoreticalMass2, deconMaxTheoPeaks.ToArray());
                    experimentalIsotopeProfileTheorecitalSum = new MzIntensityData(theoreticalMass1, scoredFragment.FitPeaks.ToArray());
                }
                experimentalFit = new IsFragmentResult(experimentalPeaksFit, scoredFragment.FitScore, scoredFragment.LScore, fragmentCompositionFound,
                    noise, signalToNoise, rangeCount, expFragmentScalar2, expFragmentSimulationPeakIndex, experimentalEnvelope, theorecital1, experimentalIsotopeProfileTheorecital2, experimentalIsotopeProfileTheorecitalSum);
            }
            else
            {
                // A window that was not scored reports the unscaled theoretical envelope.
                IMzIntensityData theorecital1 = new MzIntensityData(theoFrag1.GetMz(), theoFrag1.GetIntensity());
                if (isConvoluted)
                {                   
                    experimentalIsotopeProfileTheorecital2 = new MzIntensityData(theoreticalMass2, theoreticalIntensity2);
                    experimentalIsotopeProfileTheorecitalSum = new MzIntensityData(theoreticalMass2, theoreticalIntensity2);
                }
                fragmentCompositionFound.Add(0);
                experimentalFit = new IsFragmentResult(experimentalPeaksFit, 0, double.PositiveInfinity, fragmentCompositionFound,
                      noise, 0, rangeCount, expFragmentScalar2, expFragmentSimulationPeakIndex, experimentalEnvelope, theorecital1, experimentalIsotopeProfileTheorecital2, experimentalIsotopeProfileTheorecitalSum);
            }

            return experimentalFit;
        }

        /// <summary>
        /// Returns double.MinValue for an empty array.
        /// </summary>
        private double GetMaximumIntensity(double[] theoreticalIntensity)
        {
            double maxInt = double.MinValue;
            for (var i = 0; i < theoreticalIntensity.Length; i++)
            {
                if (theoreticalIntensity[i] >= maxInt)
                {
                    maxInt = theoreticalIntensity[i];
                }
            }

            return maxInt;
        }

        /// <summary>
        /// Closed-form least squares for one scale k that minimises the sum of (k·t − e)² over the
        /// clustered indices: k = Σt·e / Σt². Example: t = [1, 0.5] and e = [100, 60] give 130 /
        /// 1.25 = 104.
        /// </summary>
        private double SingleVariableOptimizer(double[] intensity, List<double> experimentalpeakints, int[] clusteredPeakIndices)
        {
            double model = 0;
            double vari = 0;
            for (var i = 0; i < clusteredPeakIndices.Length; i++)
            {
                model += intensity[clusteredPeakIndices[i]] * experimentalpeakints[clusteredPeakIndices[i]];
                vari += Math.Pow(intensity[clusteredPeakIndices[i]], 2.0);
            }

            return (model / vari);
        }

        /// <summary>
        /// Static lists shared by every instance and read by MinimizationFxn.
        /// </summary>
        private static readonly List<double> fitlist = new List<double>();
        private static readonly List<int> fitindex = new List<int>();
        private static readonly List<double> theoreticalint = new List<double>();
        /// <summary>
        /// Sum of squared residuals between x[0] times theoreticalint and fitlist, at each position
        /// listed in fitindex.
        /// </summary>
        private double MinimizationFxn(double[] x)
        {
            double SquaresAdded = 0;
            for (var k = 0; k < fitindex.Count; k++)
            {
                SquaresAdded += Math.Pow(x[0] * theoreticalint[fitindex[k]] - fitlist[fitindex[k]], 2.0);
            }
            return SquaresAdded;
        }

        /// <summary>
        /// Combines the intensity-only score of the list overload with a line-profile LScore
        /// computed from both spectra.
        /// </summary>
        private ScoredFragment FragmentScorer(IMzSpectrum theoreticalMzIntensityData, IMzSpectrum experimentalMzIntensityData, IList<double> noise)
        {
            var scoredFragment = FragmentScorer(theoreticalMzIntensityData.GetIntensity(), experimentalMzIntensityData.GetIntensity(), noise);
            double lScore = new LScore().ScoreSingleEnvelope(theoreticalMzIntensityData, experimentalMzIntensityData);
            return new ScoredFragment(scoredFragment.FitScore, lScore, scoredFragment.Intensity, scoredFragment.FitPeaks);
        }

        private ScoredFragment FragmentScorer(IList<double> theoreticalIntensity, IList<double> experimentalIntensities, IList<double> noise)
        {
            var fitPeaks = new List<double>();
            double expFragmentScalar = 0;
            double int2 = 0;
            double signltoNoise = 0;
            // Only peaks whose theoretical intensity exceeds the noise are scored, but every peak
            // still adds to the total intensity and to FitPeaks.
            for (var i = 0; i < theoreticalIntensity.Count; i++)
            {
                if (theoreticalIntensity[i] > noise[i])
                {
                    // An observed value above twice the theoretical one is capped at a penalty of
                    // t², so one interfering peak cannot dominate.
                    if ((experimentalIntensities[i] - theoreticalIntensity[i]) > 1 * theoreticalIntensity[i])
                    {
                        expFragmentScalar = expFragmentScalar + 1 * Math.Pow(theoreticalIntensity[i], 2);
                    }
                    else
                    {
                        // Shortfalls weigh three times as much as excesses, and an observed value
                        // below the noise counts as the noise level.
                        if (experimentalIntensities[i] < theoreticalIntensity[i])
                        {
                            if (experimentalIntensities[i] < noise[i])
                            {
                                expFragmentScalar = expFragmentScalar + 3 * Math.Pow((noise[i] - theoreticalIntensity[i]), 2);
                            }
                            else
                            {
                                expFragmentScalar = expFragmentScalar + 3 * Math.Pow((experimentalIntensities[i] - theoreticalIntensity[i]), 2);
                            }
                        }
                        else
                        {
                            expFragmentScalar = expFragmentScalar + Math.Pow((experimentalIntensities[i] - theoreticalIntensity[i]), 2);
                        }
                    }
                    signltoNoise = signltoNoise + (theoreticalIntensity[i] - noise[i]);
                }
                int2 = int2 + theoreticalIntensity[i];
                fitPeaks.Add(theoreticalIntensity[i]);
            }
            expFragmentScalar = Math.Sqrt(expFragmentScalar);
            // Score = (1 − √penalty / Σ(t − noise))², floored at 0. Example: t = [100, 50], noise
            // 10, e = [90, 60] give penalties 3·100 + 100 = 400, root 20, signal 130, and 1 −
            // 20/130 ≈ 0.846, squared ≈ 0.716.
            expFragmentScalar = 1 - (expFragmentScalar / signltoNoise);
            if (expFragmentScalar < 0)
            {
                expFragmentScalar = 0;
            }
            else
            {
                expFragmentScalar = expFragmentScalar * expFragmentScalar; //squaring for effect

            }

            // LScore stays at positive infinity here; only the spectrum overload sets it.
            return new ScoredFragment(expFragmentScalar, double.PositiveInfinity /*can't score with no line profile?*/, int2, fitPeaks);
        }

        public IsotopicDistributionQualityValidator()
        {
            ScoreEverything = false;
        }

        /// <summary>
        /// The parameters the core's IIsotopicDistributionQualityValidator calls are validated with.
        /// </summary>
        public IsotopicDistributionQualityValidator(IsotopicValidationParameters parameters) : this()
        {
            Parameters = parameters;
        }

        public IsotopicValidationParameters Parameters { get; private set; }

        INeutralMassValidationResult IIsotopicDistributionQualityValidator.Validate(TopDown.MassSpectrometry.ICentroidSpectrumFullData spectrum, IIsotopicDistribution isotopicDistribution, int? minCharge, int? maxCharge)
        {
            // Copies the caller's spectrum into this namespace's CentroidSpectrumFullData and
            // validates it with the constructor's Parameters.
            return Validate(new CentroidSpectrumFullData(spectrum.Mz, spectrum.Intensity, spectrum.Baseline, spectrum.Noise, spectrum.Resolution), isotopicDistribution, Parameters, minCharge, maxCharge);
        }

        private double DeconvoluterMinimizationFxn(double[] x)
        {
            double csquared = 0;
            for (var i = 0; i < deconsecondints.Count; i++)
            {
                // Squared residuals of a two-envelope mixture against deconexpints; taking
                // absolute values of x makes both weights act as non-negative.
                csquared = csquared + Math.Pow(Math.Abs(x[0]) * deconfirstints[i] + Math.Abs(x[1]) * deconsecondints[i] - deconexpints[i], 2);
            }
            return csquared;
        }

        /// <summary>
        /// BestClusterFinder determines if there is a preferrential cluster of data for fitting. For a peak to be fit it must show 
        /// significant peak cluster preference. The peak clusters are compared by comparing the most two consectutive peaks in the time series
        /// of peak index identification numbers. If there is an isolated peak with a high magnitude fit, or a 0 fit, then this identifies which peaks are
        /// insignificant outliers.
        /// </summary>
        private IsotopicDistributionQualityValidator.BestSortedCluster BestClusterFinder(IEnumerable<IndexedPeakScalars> indexedlist, double tolerance)
        {
            var SortedByFittingScalar = indexedlist.OrderBy(x => x.PeakScalar).ToList();
            // A sentinel 20 times the largest ratio ensures that each inner search finds a value
            // above its bound; the sentinel is last, so it is never inside a cluster range, which
            // ends before its end index.
            SortedByFittingScalar.Add(new IndexedPeakScalars(-1, SortedByFittingScalar[SortedByFittingScalar.Count - 1].PeakScalar * 20)); //a dummy variable for the algorithm to work.
            double upperbound;
            // A cluster normally needs at least two ratios, since its size must exceed 1;
            // ScoreEverything allows one.
            int bestclSize = ScoreEverything ? 0 : 1;
            int bestclstart = 0, bestclend = 0;

            for (var i = 0; i < SortedByFittingScalar.Count; i++)
            {
                if (SortedByFittingScalar[i].PeakScalar != 0)
                {
                    // Bound s(1 + t)/(1 − t); the cluster runs from s up to the first ratio above
                    // the bound. Example: with t 0.35 and sorted ratios [0, 0.5, 0.6, 0.9, 3.0],
                    // starting at 0.5 gives a bound of about 1.04 and the cluster 0.5, 0.6, 0.9;
                    // later starts give smaller clusters.
                    upperbound = (1 + tolerance) * (SortedByFittingScalar[i].PeakScalar / (1 - tolerance));

                    for (var j = i + 1; j < SortedByFittingScalar.Count(); j++)
                    {
                        if (SortedByFittingScalar[j].PeakScalar > upperbound)
                        {
                            // The strict comparison keeps the earliest, lowest-ratio cluster when
                            // sizes tie.
                            if ((j - i) > bestclSize)
                            {
                                bestclstart = i;
                                bestclend = j;
                                bestclSize = j - i;
                            }
                            break;
                        }
                    }
                }
            }
            return new BestSortedCluster(SortedByFittingScalar, bestclstart, bestclend);
        }
        static List<double> deconexpints = new List<double>();
        static List<double> deconfirstints = new List<double>();
        static List<double> deconsecondints = new List<double>();
        private class IndexedPeakScalars   /* designed for internal use, used in BestClusterFinder*/
        {
            public IndexedPeakScalars(int peakIndex, double peakScalar)
            {
                PeakIndex = peakIndex;
                PeakScalar = peakScalar;
            }

            public int PeakIndex { get; private set; }

            public double PeakScalar { get; private set; }
        }
        private class BestSortedCluster
        {
            public BestSortedCluster(List<IndexedPeakScalars> BestCluster, int StartPoint, int EndPoint)
            {
                // An EndPoint of 0 means no cluster was found, since a found end always lies above
                // its start; ClusterIndexValues then stays null.
                if (EndPoint != 0)
                {
                    double fitScalar = 0;
                    var clustind = new int[EndPoint - StartPoint];
                    for (var i = 0; i < (EndPoint - StartPoint); i++)
                    {
                        fitScalar = fitScalar + BestCluster[i + StartPoint].PeakScalar;
                        clustind[i] = BestCluster[i + StartPoint].PeakIndex;
                    }
                    AverageScalar = fitScalar / clustind.Count();
                    IsCluster = true;
                    ClusterIndexValues = clustind;
                }
                else
                {
                    IsCluster = false;
                }
            }

            public bool IsCluster { get; private set; }
            public double AverageScalar { get; private set; }
            public int[] ClusterIndexValues { get; private set; }
        }

        /// <summary>
        /// Intensity is the summed theoretical intensity and FitPeaks the theoretical intensities
        /// as they were scored.
        /// </summary>
        private class ScoredFragment
        {
            public ScoredFragment(double fitScore, double lScore, double intensity, List<double> fitPeaks)
            {
                FitScore = fitScore;
                LScore = lScore;
                Intensity = intensity;
                FitPeaks = fitPeaks;
            }

            public double FitScore { get; private set; }
            public double LScore { get; private set; }
            public double Intensity { get; private set; }
            public List<double> FitPeaks { get; private set; }
        }
    }

}
