using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Element.Properties;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// This class calculates various spectral distance functions for matching calculated formulas against a set of centroid peaks.
    /// The most common usecase for this class is to match an empirical formula against the spectrum associated with a given scan.
    /// In addition to that basic usage, this class also supports the ability to locally calibrate the mass and intensity axis of the input spectrum,
    /// and contains various methods for plotting the distance from center as a function of the mass of the input centroids.
    /// </summary>
    public class SpectralDistanceIsotopeCalculator : IComparer<SimplePacket>
    {
        private const int MinNumberCommonPackets = 1;

        private readonly IElementTable _elementTableInUse;

        private readonly FormulaParser _localFormulaParser;

        private List<SimplePacket> _measuredCentroids = new List<SimplePacket>(10);

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralDistanceIsotopeCalculator"/> class.
        /// </summary>
        /// <param name="elementLibrary">
        /// The element library to use for calculating isotopic envelopes.
        /// </param>
        public SpectralDistanceIsotopeCalculator(IElementTable elementLibrary)
        {
            if (elementLibrary == null)
            {
                throw new ArgumentNullException("elementLibrary");
            }

            _elementTableInUse = elementLibrary;

            _localFormulaParser = new FormulaParser(_elementTableInUse);

            PeakShapeCutoff = 1e-8;
            FastCentroidMode = false;
            DynamicRangeLimit = 1e9;
        }

        /// <summary>
        ///  Gets or sets a value indicating whether to use absolute intensity errors
        /// </summary>
        public bool AbsoluteIntensityErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should abundance weight 
        /// the mass values found in the spectral distance functions. This option should not
        /// stay set in the general case. Set it True only for test code etc., where you know the expected intensity errors.
        /// </summary>
        public bool AbundanceWeightedIntensityError { private get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should abundance weight 
        /// the mass values found in the spectral distance functions.
        /// </summary>
        public bool AbundanceWeightedMassError { get; set; }

        /// <summary>
        /// The divide block size of to use in the isotope pattern simulator. This value has no 
        /// effects when using the legacy or fast centroid simulator 
        /// Large values will most likely just result in empty results due to the widening of centroid peaks
        /// with larger values.
        /// </summary>
        public int BinDivisions { get; set; }

        /// <summary>
        /// Gets or sets the dynamic range limit to use in the simulator
        /// </summary>
        public double DynamicRangeLimit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should use element isotope cutoff table optimization.
        /// </summary>
        public bool ElementIsotopeCutoffTableOptimization { get; set; }

        /// <summary>
        /// Gets or sets  the expected intensity stdev percentage to use
        /// </summary>
        public double ExpectedIntensityErrorStddev { get; set; }

        /// <summary>
        /// Gets or sets  the expected Ppm tolerance to use
        /// </summary>
        public double ExpectedPpmMassErrorStddev { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should use the fast centroid mode when generating profiles.
        /// This mode will be ignored if: pipelining is enabled, or profiling is done directly to parent spectrum.
        /// </summary>
        public bool FastCentroidMode { get; set; }

        /// <summary>
        /// Gets or sets the input intensity that is distributed over centroids
        /// </summary>
        public double InputIntensity { get; set; }

        /// <summary>
        /// Gets or sets the input mass that is used for scaling to match up the measured centroids with theory.
        /// </summary>
        public double InputMass { get; set; }

        /// <summary>
        /// Gets or sets the input noise that is added to empty locations for which the offset was determined.
        /// </summary>
        public double InputNoise { get; set; }

        /// <summary>
        /// Gets or sets the intensity threshold percent theory internal
        /// </summary>
        public double IntensityThresholdPercentTheoryInternal { get; set; }

        /// <summary>
        /// Gets or sets the measured centroids to use for calculating the spectral distance.
        /// </summary>
        public List<SimplePacket> MeasuredCentroids
        {
            get => _measuredCentroids;

            internal set => _measuredCentroids = value;
        }

        /// <summary>
        /// Gets or sets the missing packet penalty mode.
        /// </summary>
        public MissingPacketPenaltyMode MissingPacketPenaltyMode { get; set; }

        /// <summary>
        /// Gets or sets the normalization mode
        /// </summary>
        public PatternNormalizationMode NormalizationMode { get; set; }

        /// <summary>
        /// Gets or sets the peak shape cutoff.
        /// </summary>
        public double PeakShapeCutoff { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should pipeline to the post processing stage.
        /// This option is ignored when FastCentroidMode is specified.
        /// </summary>
        public bool Pipeline { get; set; }

        /// <summary>
        /// Gets or sets the power series optimization to use.
        /// </summary>
        public int PowerSeriesOptimization { get; set; }

        /// <summary>
        /// Gets or sets the sd distance that corresponds to best fit.  Anything 
        /// less than this value will convert into 100% fit.
        /// </summary>
        public double Sd0PercentFitInStddev { get; set; }

        /// <summary>
        /// Gets or sets the sd distance that corresponds to worst fit.  Anything 
        /// larger than this value will convert into 0% fit.
        /// </summary>
        public double Sd100PercentFitInStddev { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to consolidate natural abundance mnemonics.
        /// This option is for backward compatibility in formula checking.  It may go away in the future.
        /// New applications should not use this flag.
        /// </summary>
        public IsotopeConsolidation SetIsotopeConsolidation { get; set; }

        /// <summary>
        /// Gets or sets the peak shape that is to be used in the simulation.
        /// </summary>
        public PeakShape SimulationPeakShape { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should use buffer pooling when generating profiles.
        /// </summary>
        public bool UseBufferPooling { get; set; }

        /// <summary>
        /// Gets or sets the distance way from center that is not counted against deviation. (no penalty)
        /// </summary>
        public double ZeroPercentFitInStddev { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the calculation should recalibrate the theoretical masses to align the 
        /// most intense theoretical isotope mass with the most intense empirical mass.
        /// This option is intended for temporarily broken calibration cases.
        /// </summary>
        internal bool DynamicA0Recalibration { get; set; }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        internal int Resolution { get; set; }

        private IElementTable ElementTableInUse => _elementTableInUse;

        /// <summary>
        /// Creates a simulator based on the parameters provided.
        /// </summary>
        /// <param name="centroidAlgorithm">
        /// The centroid algorithm.
        /// </param>
        /// <param name="peakCharge">
        /// The peak Charge.
        /// </param>
        /// <param name="resolutionForSimulation">
        /// The resolution for simulation.
        /// </param>
        /// <param name="shape">
        /// The shape.
        /// </param>
        /// <param name="mode">
        /// The mode.
        /// </param>
        /// <param name="intensityThreshold">
        /// The intensity threshold.
        /// </param>
        /// <param name="abundanceData">
        /// The abundance data.
        /// </param>
        /// <returns>
        /// The simulation.
        /// </returns>
        public static Simulation CreateSimulator(
            CentroidAlgorithm centroidAlgorithm, 
            double peakCharge, 
            int resolutionForSimulation, 
            PeakShape shape, 
            IProfileCreator mode, 
            double intensityThreshold, 
            IElementTable abundanceData)
        {
            // Truncates toward zero for both signs, so -2.7 becomes -2 and 2.7 becomes 2.
            int chargeInUse = peakCharge < 0 ? -1 * (int)(-1 * peakCharge) : (int)peakCharge;

            var simulator = new Simulation
                                {
                                    ProfileCreator = mode,
                                    AbundanceData = abundanceData,
                                    CentroidAlgorithm = centroidAlgorithm,
                                    Charge = chargeInUse,
                                    PeakShape = shape,
                                    ResolvingPower = resolutionForSimulation,
                                    SamplesPerPeak = 8,
                                    Style = Simulation.OutputStyle.Centroid, 
                                    ExponentialScan = true,
                                    IntensityThresholdPercentTheoryInternal = intensityThreshold
                                };
            return simulator;
        }

        /// <summary>
        /// Gets the max intensity in the theoretical pattern.
        /// </summary>
        /// <param name="simulationResults">
        /// The simulation Results.
        /// </param>
        /// <returns>
        /// The max intensity in the theoretical pattern.
        /// </returns>
        public static double GetMaxIntensity(SimulationResult[] simulationResults)
        {
            double max = 0;
            foreach (SimulationResult result in simulationResults)
            {
                if (result.Abundance > max)
                {
                    max = result.Abundance;
                }
            }

            return max;
        }

        /// <summary>
        /// Convert spectral distance function to %fit
        /// This conversion assumes that a distance function of 0 is best, 
        /// which is the case for our current spectral distance functions.
        /// </summary>
        /// <param name="distance">
        /// SD function value
        /// </param>
        /// <param name="sd0PercentFitInStddev">
        /// SD value to assign 100% fit
        /// </param>
        /// <param name="sd100PercentFitInStddev">
        /// SD value to assign 0% fit
        /// </param>
        /// <returns>
        /// A value between 0..100 indicating percentage fit
        /// </returns>
        public static double SdConvertDistanceToFit(
            double distance, double sd0PercentFitInStddev, double sd100PercentFitInStddev)
        {
            // Linear map of the distance onto 0..100, clamped at both ends. For example, with sd0
            // = 0 and sd100 = 4, a distance of 1 gives 75. Equal sd0 and sd100 divide by zero, and
            // a NaN result passes both clamps unchanged.
            double fit = ((sd0PercentFitInStddev - sd100PercentFitInStddev) - (distance - sd100PercentFitInStddev))
                         * 100 / (sd0PercentFitInStddev - sd100PercentFitInStddev);
            if (fit < 0)
            {
                fit = 0;
            }
            else if (fit > 100)
            {
                fit = 100;
            }

            return fit;
        }

        /// <summary>
        /// Creates the intermediate result.
        /// </summary>
        /// <param name="simulation">
        /// The simulation.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        /// <returns>
        /// The intermediate result.
        /// </returns>
        public SpectralDistanceIntermediateResult CreateIntermediateResult(
            Simulation simulation, CompositionResult result)
        {
            var entry = new SpectralDistanceIntermediateResult
                            {
                                StrippedComposition = StripFormula(result.Formula),
                                Resolution = simulation.ResolvingPower
                            };
            // Copying the composition result happens before the simulation, so the DeltaMass read
            // below comes from the input result.
            result.CopyTo(entry);

            this.ConfigureSimulator(simulation, entry.StrippedComposition);
            entry.IsotopePattern = this.CalculateIsotopePattern(simulation);

            // move on to the next result early...
            if (entry.IsotopePattern.Count == 0)
            {
                return entry;
            }

            this.FindMatchingPackets(entry);

            double autoCalAm;
            if (DynamicA0Recalibration)
            {
                // Recalibration shifts by the negated mass error of the input composition result.
                autoCalAm = -result.DeltaMass;
            }
            else
            {
                autoCalAm = 0.0;
            }
            entry.CalculateNormalizationFactor(NormalizationMode);
            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                this.CalculateSpectralDistanceIonStatistic(entry, null, autoCalAm);
            }
            else
            {
                this.CalculateSpectralDistance(entry, null, autoCalAm);
            }
            
            entry.SpectralFit = SdConvertDistanceToFit(entry.SpectralDistance, Sd0PercentFitInStddev, Sd100PercentFitInStddev);

            return entry;
        }

        /// <summary>
        /// The compare.
        /// </summary>
        /// <param name="x">
        /// The x.
        /// </param>
        /// <param name="y">
        /// The y.
        /// </param>
        /// <returns>
        /// The comparison result
        /// </returns>
        public int Compare(SimplePacket x, SimplePacket y)
        {
            // Null packets compare as equal to anything. This keeps the comparer from throwing
            // during the BinarySearch.
            if (x == null || y == null)
            {
                return 0;
            }

            if (x.Mass > y.Mass)
            {
                return 1;
            }

            if (x.Mass < y.Mass)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Finds the matching packets for the calculation if required to do so.
        /// </summary>
        /// <param name="entry">The intermediate result to fill in with matches.</param>
        private void FindMatchingPackets(SpectralDistanceIntermediateResult entry)
        {
            double normFactorMeasuredAbsToTheoryPercent = FindTheoreticalPattern(entry);

            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                FindMeasuredDataMatchingIsotopeIonStatistic(entry, normFactorMeasuredAbsToTheoryPercent, false);
            }
            else
            {
                foreach (var packet in entry.IsotopePattern)
                {
                    this.FindMeasuredDataMatchingIsotope(entry, packet, normFactorMeasuredAbsToTheoryPercent);
                }                
            }
        }

        /// <summary>
        /// Locates the measured data matching the theoretical pattern.
        /// </summary>
        /// <param name="entry">
        /// The entry containing iso pattern.
        /// </param>
        /// <param name="packet">
        /// The packet.
        /// </param>
        /// <param name="normFactMeasAbsToTheoryPcnt">norm factor from abs to %</param>
        private void FindMeasuredDataMatchingIsotope(
            SpectralDistanceIntermediateResult entry, 
            SpecialPacket packet,
            double normFactMeasAbsToTheoryPcnt)
        {
            // this method assumes non-ionstat error policy is in effect
            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                throw new ApplicationException("MissingPacketPenaltyMode PenaltyIonStatistic must be handled in function FindMeasuredDataMatchingIsotopeIonStatistic");
            }

            const double PpmTol = 10d;

            // The matching window is a product of constants and settings. For example, with
            // ZeroPercentFitInStddev 1, 2 ppm and InputMass 500, the half-width is 10*1*2*500/1e6
            // = 0.01 amu.
            double zeroDistanceAmu = PpmTol * ZeroPercentFitInStddev * this.ExpectedPpmMassErrorStddev * this.InputMass / 1e6;
            double lowMassTolerance = packet.MassTheory - zeroDistanceAmu;
            double highMassTolerance = packet.MassTheory + zeroDistanceAmu;
            int count = MeasuredCentroids.Count;
            double minSd = 1000;
            int centroid = -1; // -1 means not found
            double concreteStddev = this.ExpectedPpmMassErrorStddev * packet.MassTheory / 1e6;
            double intensityStddev;
            if (AbsoluteIntensityErrors)
            {
                intensityStddev = ExpectedIntensityErrorStddev;
            }
            else
            {
                intensityStddev = ExpectedIntensityErrorStddev * packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent / 100.0;
            }
            
            int i = 0;

            // since the packets are sorted by mass, we can optimize this with a binary search
            if (count > 200)
            {
                i = MeasuredCentroids.BinarySearch(new SimplePacket { Mass = lowMassTolerance }, this);

                if (i < 0)
                {
                    i = ~i;
                }
            }

            for (; i < count; i++)
            {
                double mass = MeasuredCentroids[i].Mass;

                if (mass < lowMassTolerance)
                {
                    continue;
                }

                if (mass > highMassTolerance)
                {
                    break;
                }

                // ReSharper disable InconsistentNaming
                double IntensityScaled = MeasuredCentroids[i].Intensity 
                                         * normFactMeasAbsToTheoryPcnt - packet.IntensityTheory
                                         * entry.NormalizationFactorTheoryAbsToTheoryPercent;

                // ReSharper restore InconsistentNaming
                double massDistance = mass - packet.MassTheory;

                // ReSharper disable InconsistentNaming
                double IntStddevRatio = IntensityScaled / intensityStddev;

                // ReSharper restore InconsistentNaming
                massDistance /= concreteStddev;

                // Only the nearest candidate in the combined mass/intensity stddev space is kept.
                // Candidates at 1000 stddev or more are never chosen.
                double simpleDistance = Math.Sqrt(Math.Pow(IntStddevRatio, 2) + Math.Pow(massDistance, 2));

                if (simpleDistance < minSd)
                {
                    minSd = simpleDistance;
                    centroid = i;
                }
            }

            if (centroid >= 0)
            {
                entry.MeasuredNonZeroIntensityPackets++;
                packet.IntensityMeasured = MeasuredCentroids[centroid].Intensity;
                packet.MassMeasured = MeasuredCentroids[centroid].Mass;
            }
        }

        /// <summary>
        /// Locates the measured data matching the theoretical pattern, using ion statistics for error bounds
        /// </summary>
        /// <param name="entry">
        /// The entry containing iso pattern.
        /// </param>
        /// <param name="normFactMeasAbsToTheoryPcnt">
        ///  % of theoretical per unit intensity of measured
        /// </param>
        /// <param name="overrideTest">if true, forces a calculation using an ion statistic method by overriding any error penalty mode inference </param>
        private void FindMeasuredDataMatchingIsotopeIonStatistic(
                    SpectralDistanceIntermediateResult entry,
                    double normFactMeasAbsToTheoryPcnt, 
                    bool overrideTest)
        {
            // this method assumes ion statistic policy is in effect
            if (!overrideTest && MissingPacketPenaltyMode != MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                throw new ApplicationException("This function handles MissingPacketPenaltyMode.PenaltyIonStatistic only. All other modes must be hamdled in function FindMeasuredDataMatchingIsotope");
            }

            // Max throws on an empty pattern. Callers return early when the pattern count is 0.
            double basePeakAbundance = entry.IsotopePattern.Max(s => s.IntensityTheory);
            
            foreach (SpecialPacket packet in entry.IsotopePattern)
            {
                double zeroDistanceAmu = this.ExpectedPpmMassErrorStddev * packet.MassTheory / 1e6;
                double lowMassTolerance = packet.MassTheory - zeroDistanceAmu;
                double highMassTolerance = packet.MassTheory + zeroDistanceAmu;
                // theory intensity sd
                double theorAbundancePcnt = packet.IntensityTheory / basePeakAbundance * 100d;
                var intSdPair = this.GetExpectedIntensityError(theorAbundancePcnt, normFactMeasAbsToTheoryPcnt, entry.Resolution);
                double intensityStddev = intSdPair.Item1;

                // in abs units
                double lowAbsIntensityLimit = theorAbundancePcnt / normFactMeasAbsToTheoryPcnt - intensityStddev;
                double highAbsIntensityLimit = theorAbundancePcnt / normFactMeasAbsToTheoryPcnt + intensityStddev;

                int centroid = -1; // -1 means not found
                double minSd = Double.MaxValue;

                int numberPackets = MeasuredCentroids.Count;
                PacketMatchMode bestPacketMatchMode = PacketMatchMode.Unmatched;
                for (int i = 0; i < numberPackets; i++)
                {
                    SimplePacket measuredPacket = MeasuredCentroids[i];
                    // MatchMode is reused as scratch for every centroid and is overwritten after
                    // the loop with the best mode or Unmatched.
                    packet.MatchMode = this.GetMatchMode(-entry.DeltaMass, measuredPacket, lowMassTolerance, highMassTolerance, lowAbsIntensityLimit, highAbsIntensityLimit);

                    if (packet.MatchMode == PacketMatchMode.MatchingIonStatistic
                        || packet.MatchMode == PacketMatchMode.MatchingButIntensityError
                        || packet.MatchMode == PacketMatchMode.MatchNoisePolicy)
                    {
                        double massDistance = measuredPacket.Mass - packet.MassTheory;

                        // The scale here divides by the first pattern packet, not by the base peak
                        // used above, so the two agree only when packet 0 is the most intense.
                        double IntensityScaled = measuredPacket.Intensity
                                                 - packet.IntensityTheory
                                                   / entry.IsotopePattern[0].IntensityTheory
                                                   / normFactMeasAbsToTheoryPcnt * 100d;

                        double scaledMassDistance = massDistance / zeroDistanceAmu;
                        double scaledIntensityDistance = IntensityScaled / intensityStddev;

                        // The squared distance is compared without a square root; ordering is the
                        // same, so the nearest candidate does not change.
                        double distance = scaledMassDistance * scaledMassDistance
                                          + scaledIntensityDistance * scaledIntensityDistance;

                        if (distance < minSd)
                        {
                            minSd = distance;
                            bestPacketMatchMode = packet.MatchMode;
                            centroid = i;
                        }
                    }
                    else if (packet.MatchMode == PacketMatchMode.OutOfRangeError
                             || packet.MatchMode == PacketMatchMode.OutOfRangeErrorNotCounted
                             || packet.MatchMode == PacketMatchMode.NotMatchingNoisePolicy)
                    {
                        // Once we have gotten a packet whose mass exceeds the limit for matching, we can safely exit the Foreach.

                        break;
                    }
                }

                if (centroid >= 0)
                {
                    packet.MassMeasured = MeasuredCentroids[centroid].Mass;
                    packet.IntensityMeasured = MeasuredCentroids[centroid].Intensity;
                    packet.MatchMode = bestPacketMatchMode;
                    entry.MeasuredNonZeroIntensityPackets++;
                }
                else
                {
                    packet.MassMeasured = 0;
                    packet.IntensityMeasured = 0;
                    packet.MatchMode = PacketMatchMode.Unmatched;
                }
            }
        }

        /// <summary>
        /// Locates the theoretical pattern.
        /// </summary>
        /// <param name="entry">
        /// The entry.
        /// </param>
        /// <returns>
        /// The Normalization Factor Measured Abs To Theory Percent. Guaranteed not zero or negative.
        /// </returns>
        private double FindTheoreticalPattern(SpectralDistanceIntermediateResult entry)
        {
            // This start value means packets more than 10000 amu from InputMass are never chosen
            // as the closest one.
            double closestMass = 10000;
            double basePeakAbundance = 0;
            double closestIntensity = 0;
            foreach (var packet in entry.IsotopePattern)
            {
                double distance = Math.Abs(this.InputMass - packet.MassTheory);
                double itensity = packet.IntensityTheory;
                if (distance < closestMass)
                {
                    closestMass = distance;
                    closestIntensity = itensity;
                }

                if (itensity > basePeakAbundance)
                {
                    basePeakAbundance = itensity;
                }
            }

            // If the closest packet has zero intensity, the normalization factors would be zero or
            // undefined, so this throws instead.
            if (closestIntensity <= 0)
            {
                throw new InvalidOperationException(Properties.Resources.ZeroIntensityError);
            }

            // The measured-to-theory factor maps InputIntensity onto the relative theory intensity
            // of the packet closest to InputMass. For example, if the closest packet is 50% of the
            // base peak and InputIntensity is 2000, the factor is 0.025 percent per unit. An
            // InputIntensity of 0 gives infinity.
            double normFactorMeasuredAbsToTheoryPercent = (closestIntensity / basePeakAbundance * 100) / this.InputIntensity;
            entry.NormalizationFactorTheoryAbsToTheoryPercent = 100d / basePeakAbundance;

            return normFactorMeasuredAbsToTheoryPercent;
        }

        /// <summary>
        /// Using ion statistics and thermometer correction, find expected intensity error.
        /// </summary>
        /// <param name="intensityTheoryPercent">theoretical intensity % relative to base, normalized to 100.</param>
        /// <param name="normFactMeasAbsToTheoryPercent">normalization factor measured absolute to theory. e.g. if measured is 20 at 40% </param>
        /// <param name="resolution">resolution setting in the distance object.</param>
        /// <returns>returns a pair of items, item1=intensity error, item2=ion statistical error</returns>
        private Tuple<double, double> GetExpectedIntensityError(double intensityTheoryPercent, double normFactMeasAbsToTheoryPercent, int resolution)
        {
            // theory intensity sd
            double intensityStddevTempAbs;
            double intensityStddevIonAbs = 0;

            if (AbsoluteIntensityErrors)
            {
                intensityStddevTempAbs = (InputIntensity * ExpectedIntensityErrorStddev) / 100;
            }

            // case 2, where we expect greater absolute errors with greater intensities
            else
            {
                intensityStddevTempAbs = (InputIntensity * intensityTheoryPercent / 100) * this.ExpectedIntensityErrorStddev / 100;
            }

            // ion statistics
            if (InputNoise > 0)
            {
                // approximate the SN of the base line peak
                double SNbasePeak = InputIntensity / InputNoise;
                double measAbundanceBase = SNbasePeak;

                // approximate the absolute abundance of the peak in question
                double measAbundanceAn = measAbundanceBase * intensityTheoryPercent / 100;
                double intensityStddevIonPcnt = GetOneStdevIonStatisticError(measAbundanceBase, measAbundanceAn,
                    intensityTheoryPercent / normFactMeasAbsToTheoryPercent, resolution);

                // The ion-statistic term is three one-sigma values, and it is added to the
                // percentage-based error. Item2 returns this term alone for the details output.
                intensityStddevIonAbs = intensityStddevIonPcnt * 3;
            }

            return new Tuple<double, double>(intensityStddevTempAbs + intensityStddevIonAbs, intensityStddevIonAbs);
        }

        /// <summary>
        /// Attempts to match a simple packet to an isotope packet to find deltas.
        /// </summary>
        /// <param name="offsetAmu">The Offset Amu.</param>
        /// <param name="simplePacket">The simple packet.</param>
        /// <param name="lowMassLimit">The low mass limit.</param>
        /// <param name="highMassLimit">The high mass limit.</param>
        /// <param name="lowAbsIntensityLimit">absolute intensity of a low spectrum packet causing no penalty.</param>
        /// <param name="highAbsIntensityLimit">absolute intensity of a high spectrum packet causing no penalty.</param>
        /// <returns>The Match Mode.</returns>
        private PacketMatchMode GetMatchMode(double offsetAmu, SimplePacket simplePacket, double lowMassLimit, double highMassLimit, double lowAbsIntensityLimit, double highAbsIntensityLimit)
        {
            PacketMatchMode returnValue;

            // offsets small offsets are OK without dynamic recalibration.
            double atomicMassInPeakPivot;
            
            if (DynamicA0Recalibration)
            {
                // Applying the offset to the measured mass happens only under dynamic
                // recalibration; otherwise raw masses are tested against the window.
                atomicMassInPeakPivot = simplePacket.Mass + offsetAmu;
            }
            else
            {
                atomicMassInPeakPivot = simplePacket.Mass;
            }
            
            if (atomicMassInPeakPivot < lowMassLimit)
            {
                returnValue = PacketMatchMode.OutOfRangeLowMass;
            }
            else if (atomicMassInPeakPivot >= lowMassLimit && atomicMassInPeakPivot <= highMassLimit)
            {
                if (simplePacket.Intensity < lowAbsIntensityLimit)
                {
                    returnValue = PacketMatchMode.MatchNoisePolicy;
                }
                else if (simplePacket.Intensity >= lowAbsIntensityLimit 
                    && simplePacket.Intensity <= highAbsIntensityLimit)
                {
                    returnValue = PacketMatchMode.MatchingIonStatistic;
                }
                else
                {
                    // intensity of measured packet too high
                    returnValue = PacketMatchMode.MatchingButIntensityError;
                }
            }
            else
            {
                returnValue = PacketMatchMode.OutOfRangeError;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the missed packet penalty.
        /// </summary>
        /// <param name="calculatedSpectralDistance">
        /// The calculated spectral distance.
        /// </param>
        /// <param name="signalToNoise">
        /// The signal To Noise ratio at the peak where the packet was expected.
        /// </param>
        /// <returns>
        /// The missed packet penalty.
        /// </returns>
        private double GetMissedPacketPenalty(double calculatedSpectralDistance, double signalToNoise)
        {
            double missPacketPenalty = 0;
            // Modes not listed, including PenaltyIonStatistic, give a penalty of 0.
            switch (MissingPacketPenaltyMode)
            {
                case MissingPacketPenaltyMode.PenaltyEqualToSpectralDistance:
                    missPacketPenalty = calculatedSpectralDistance;
                    break;

                case MissingPacketPenaltyMode.PenaltyFor1Sigma:
                    missPacketPenalty = 1;
                    break;

                case MissingPacketPenaltyMode.PenaltyFor2Sigma:
                    missPacketPenalty = 2;
                    break;

                case MissingPacketPenaltyMode.PenaltyFor4Sigma:
                    missPacketPenalty = 4;
                    break;

                case MissingPacketPenaltyMode.PenaltyForSignalToNoise:
                    // adds a multiplier to the sigma until sn >= 30.
                    missPacketPenalty = 1 * GetMultiplierForSignalToNoise(signalToNoise);
                    break;
            }

            return missPacketPenalty;
        }

        /// <summary>
        /// Calculates one standard deviation of ion statistical error, based on formulat in Kaufmann, et. al. "The utility.." J. Mass Spec. 2007
        /// encompassing data from a number of pulses, where the u-axis is reported compoenents scaled by magnitude of u-axis.
        /// The input is normally peak detection window.
        /// </summary>
        /// <param name="signalToNoiseBase">
        /// The signal To Noise ratio at optimal (base) A<sup>n</sup> peak
        /// </param>
        /// <param name="signalToNoiseAn">
        /// The signal To Noise ratio at the intensities in question
        /// </param>
        /// <param name="intensity">the intensity (not in %) at which we wish to calculate the relative std dev</param>
        /// <param name="resolution"> the resolution setting</param>
        /// <returns>one sigma measurement of ion statistic.</returns>
        private double GetOneStdevIonStatisticError(double signalToNoiseBase, double signalToNoiseAn, double intensity, int resolution)
        {
            //  note: normalized resolution at m/z=1000..final resolution
            double quarterThreshold = 6d * signalToNoiseBase * Math.Sqrt(60000.0d / resolution);
            double quarterThreshold2 = 6d * signalToNoiseAn * Math.Sqrt(60000.0d / resolution);
            // sqrt(q)/q equals 1/sqrt(q), the Poisson relative error. The base and An errors are
            // combined in quadrature.
            double incrementSdBase = Math.Sqrt(quarterThreshold) / quarterThreshold;
            double incrementSdAn = Math.Sqrt(quarterThreshold2) / quarterThreshold2;
            double sd = Math.Sqrt((incrementSdBase * incrementSdBase) + (incrementSdAn * incrementSdAn));
            return intensity * sd;
        }

        /// <summary>
        /// Looks for the multiplier to be used based on signal to noise
        /// </summary>
        /// <param name="signalToNoiseRatio">
        /// The signal To Noise ratio.
        /// </param>
        /// <returns>
        /// The multiplier for signal to noise.
        /// </returns>
        private static double GetMultiplierForSignalToNoise(double signalToNoiseRatio)
        {
            double multiplier = 4.0d;

            // S/N below 10 gives 1, S/N from 10 to below 30 gives 2, and S/N of 30 or more (or
            // NaN) gives 4.
            if (signalToNoiseRatio < 10)
            {
                multiplier = 1;
            }
            else 
            if (signalToNoiseRatio < 30)
            {
                multiplier = 2;
            }

            return multiplier;
        }

        /// <summary>
        /// The strip formula.
        /// </summary>
        /// <param name="formula">The formula in string format.</param>
        /// <returns>The stripped formula</returns>
        private string StripFormula(string formula)
        {
            if (SetIsotopeConsolidation == IsotopeConsolidation.ConsolidateIsotopes)
            {
                // It is much faster (4-5 times faster) to use just string processing
                // to strip out the isotope specifiers and dots than to do the parse
                // directly over.
                return RemoveDotsAndIsoSpecifier(formula);
            }
            return this.StripFormulaOriginal(formula);
        }

        /// <summary>
        /// The strip formula.
        /// </summary>
        /// <param name="formula">The formula in string format.</param>
        /// <returns>The stripped formula</returns>
        private string StripFormulaOriginal(string formula)
        {
            // Determine if a strip is required by scanning for the depreacted natural abundance indicator.
            // most formula contain no natural abundance specifiers.
            int length = formula.Length;
            bool parseRequired = false;

            // Only formulas with a '[' specifier need the full parse. All others are returned
            // unchanged.
            for (int counter = 0; counter < length; counter++)
            {
                if (formula[counter] == '[')
                {
                    parseRequired = true;
                    break;
                }
            }

            if (!parseRequired)
            {
                return formula;
            }

            StringBuilder result = new StringBuilder(100);
            ElementList elementList = _localFormulaParser.DevelopElementStructuresFromString(formula);
            while (elementList != null)
            {
                ElementIsotopes elementIsotopes = ElementTableInUse.FindIsotopes(elementList.IsotopeMnemonic);

                // The isotope is written without brackets when its nominal mass equals the rounded
                // weight of the element's first isotope, and with brackets otherwise. Weights[0]
                // is assumed to be that reference isotope.
                if (elementList.IsotopeNominalMass == (int)(elementIsotopes.Weights[0] + 0.5))
                {
                    result.AppendFormat("{0}{1}", elementList.IsotopeMnemonic, elementList.Quantity);
                }
                else
                {
                    result.AppendFormat("[{0}]{1}{2}", elementList.IsotopeNominalMass, elementList.IsotopeMnemonic, elementList.Quantity);
                }

                elementList = elementList.Next;
            }

            return result.ToString();
        }

        /// <summary>
        /// Removes consolidates all isotope specifiers in a formula yielding an invariant [] free formula.
        /// </summary>
        /// <param name="input">The input</param>
        /// <returns>A copy of the stripped formula if required or the input string passed in.</returns>
        private static string RemoveDotsAndIsoSpecifier(string input)
        {
            char[] output = new char[input.Length];
            bool skip = false;
            int outputCounter = 0;

            foreach (char current in input)
            {
                if (current == '[')
                {
                    skip = true;
                }
                else if (current == ']')
                {
                    skip = false;
                }
                else if (current != '.' && !skip)
                {
                    output[outputCounter++] = current;
                }
            }

            return new string(output, 0, outputCounter);
        }

        /// <summary>
        /// Converts the input arrays to SimpleAtomicPackets.
        /// </summary>
        /// <param name="masses">
        /// The masses.
        /// </param>
        /// <param name="intensities">
        /// The intensities.
        /// </param>
        /// <returns>
        /// The converted theoretical data.
        /// </returns>
        private List<SpecialPacket> AddTheoreticalPattern(double[] masses, double[] intensities)
        {
            const double BasePeakIntensity = 100d;

            List<SpecialPacket> results;

            double maxIntensity = 0;

            for (int index = 0; index < intensities.Length; index++)
            {
                if (intensities[index] > maxIntensity)
                {
                    maxIntensity = intensities[index];
                }
            }

            // maxIntensity now holds the threshold value: packets at or above this percent of the
            // largest input intensity are kept. Masses must be at least as long as intensities.
            maxIntensity = maxIntensity * this.IntensityThresholdPercentTheoryInternal / BasePeakIntensity;

            results = new List<SpecialPacket>(intensities.Length / 2);
            for (int index = 0; index < intensities.Length; index++)
            {
                if (intensities[index] >= maxIntensity)
                {
                    results.Add(new SpecialPacket { MassTheory = masses[index], IntensityTheory = intensities[index] });
                }
            }

            return results;
        }

        /// <summary>
        /// Calculates the isotope pattern.
        /// </summary>
        /// <param name="s">
        /// The s.
        /// </param>
        /// <returns>
        /// The calculated isotope pattern
        /// </returns>
        private List<SpecialPacket> CalculateIsotopePattern(Simulation s)
        {
            s.IntensityThresholdPercentTheoryInternal = IntensityThresholdPercentTheoryInternal;
            SimulationResult[] theoreticalPattern = s.Simulate();

            if (theoreticalPattern == null)
            {
                // guard against the simulation failing and returning null.
                return new List<SpecialPacket>();
            }

            double maxIntensity = GetMaxIntensity(theoreticalPattern);
            // The simulator also receives this threshold, and this filter repeats it on the
            // returned results.
            double magnitudeCutoff = maxIntensity * this.IntensityThresholdPercentTheoryInternal / 100;

            int elementCount = 0;
            foreach (SimulationResult result in theoreticalPattern)
            {
                if (result.Abundance >= magnitudeCutoff)
                {
                    elementCount++;
                }
            }

            List<SpecialPacket> formattedPattern = new List<SpecialPacket>(elementCount);
            foreach (SimulationResult result in theoreticalPattern)
            {
                if (result.Abundance >= magnitudeCutoff)
                {
                    formattedPattern.Add(
                        new SpecialPacket { MassTheory = result.Mass, IntensityTheory = result.Abundance });
                }
            }

            return formattedPattern;
        }

        /// <summary>
        /// Configures the simulator to behave with the requirements to output the same way as the other
        /// spectral distance calculation functions.
        /// </summary>
        /// <param name="s">
        /// The s.
        /// </param>
        /// <param name="formula">
        /// The formula.
        /// </param>
        private void ConfigureSimulator(Simulation s, string formula)
        {
            s.FastCentroidMode = this.FastCentroidMode;
            // Sorting before profile generation is tied to non-fast mode.
            s.SortBeforeProfile = !this.FastCentroidMode;

            s.PatternOptimizations.DynamicRangeLimit = DynamicRangeLimit;
            s.PeakShapeCutoff = this.PeakShapeCutoff;
            s.FormulaToSimulate = formula;
            s.ProfileGenerationPowerSeriesOptimization = this.PowerSeriesOptimization;
            s.UseBufferPooling = this.UseBufferPooling;
            s.PatternOptimizations.ElementIsotopeCutoffTableOptimization = ElementIsotopeCutoffTableOptimization;

            s.NoMixtureChecks = true;

            if (ElementIsotopeCutoffTableOptimization)
            {
                s.PatternOptimizations.ElementIsotopeCutoffKeepAbundances = 300;
            }

            // Any PowerSeriesOptimization above 1 maps to a fixed level of 5; otherwise it is off.
            if (PowerSeriesOptimization > 1)
            {
                s.PatternOptimizations.ElementIsotopePowerSeriesOptimization = 5;
            }
            else
            {
                s.PatternOptimizations.ElementIsotopePowerSeriesOptimization = 0;
            }

            s.PipelinedMode = Pipeline;
            s.BinDivisions = BinDivisions;
        }

        /// <summary>
        /// Calculates the spectral distance.
        /// </summary>
        /// <param name="entry">The information about the theoretical pattern</param>
        /// <param name="spectrumDistanceDetails">The spectrum Distance Details.</param>
        /// <param name="offset">The offset in mass to apply to calibrate the masses.</param>
        internal void CalculateSpectralDistance(SpectralDistanceIntermediateResult entry, SdSpectrumDistanceDetails spectrumDistanceDetails, double offset)
        {
            double resultDistance;
            double contributionSum = 0.0;
            double numerator = 0;
            double denominator = 0;
            int numberMissed = 0;

            int numberTheoretical = entry.IsotopePattern.Count;
            int numberMeasured = MeasuredCentroids.Count;
            for (int counter = 0; counter < numberTheoretical; counter++)
            {
                SpecialPacket theoreticalPacket = entry.IsotopePattern[counter];

                double atomicMassInPeak = theoreticalPacket.MassTheory;
                double peakIntensity = theoreticalPacket.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;

                // prepare the abundance weights
                double massWeight = 1;
                double intensityWeight = 1;
                if (AbundanceWeightedMassError)
                {
                    massWeight = peakIntensity / 100;
                }

                if (AbundanceWeightedIntensityError)
                {
                    intensityWeight = peakIntensity / 100;
                }

                // Starting values of 4, 2 and 2 act as the "not found" result. Any centroid within
                // 4 combined stddev replaces them, and without a replacement the packet falls into
                // the missed branch below.
                double bestDistance = 4;
                double massDistance = 2;
                double intensityDistance = 2; 

                // The penalty for an assumed distance of 1 at S/N 100 only offsets the derived
                // mass and intensity reported in the details. It has no effect on the distance
                // itself.
                double missedPacketPenalty = this.GetMissedPacketPenalty(1, 100);

                double derivedAtomicMassInPeak = atomicMassInPeak + missedPacketPenalty * this.ExpectedPpmMassErrorStddev / 1000000 * atomicMassInPeak;
                double derivedPeakIntensity = AbsoluteIntensityErrors ? peakIntensity + missedPacketPenalty * this.ExpectedIntensityErrorStddev : peakIntensity + missedPacketPenalty * this.ExpectedIntensityErrorStddev * peakIntensity / 100;
                double measuredIntAbs = 0;
                bool found = false;

                // Ratio of the two normalization factors; it converts a measured absolute
                // intensity into the theory-percent scale used by peakIntensity.
                double normFactMeasAbsToTheoryPcnt = entry.NormalizationFactorTheoryAbsToTheoryPercent / entry.NormalizationFactorTheoryAbsToMeasuredAbs;

                // switch between % stddev and abs stddev...
                bool absoluteIntensityErrors = AbsoluteIntensityErrors;

                // Scale factor that turns an amu difference into a count of mass standard
                // deviations. For example, at m = 500 and 2 ppm the stddev is 0.001 amu, so the
                // factor is 1000 and a 0.003 amu offset scores 3.
                double invertedSquaredConcreteMassStddev = 1000000 / (atomicMassInPeak * ExpectedPpmMassErrorStddev);

                int matchedPacket = 0;
                for (int j = 0; j < numberMeasured; j++)
                {
                    SimplePacket packet = MeasuredCentroids[j];
                    double measuredPacket = packet.Mass + offset;

                    // perform a very quick test first to see if we are too far away already
                    double scaledMassDistance = (atomicMassInPeak - measuredPacket) * invertedSquaredConcreteMassStddev;

                    if (scaledMassDistance > 4)
                    {
                        continue;
                    }

                    if (scaledMassDistance < -4)
                    {
                        break;
                    }

                    double scaledIntensity = packet.Intensity * normFactMeasAbsToTheoryPcnt;

                    double intDeltaAbs;

                    if (absoluteIntensityErrors)
                    {
                        intDeltaAbs = peakIntensity - scaledIntensity;
                    }
                    else
                    {
                        // In relative mode the intensity delta is expressed as a percent of the
                        // theory intensity, so a theory intensity of zero would divide by zero;
                        // the threshold filtering normally leaves only positive intensities.
                        intDeltaAbs = (peakIntensity - scaledIntensity) / peakIntensity * 100;
                    }

                    double intsStdRatio = intDeltaAbs / this.ExpectedIntensityErrorStddev;
                    double al = Math.Sqrt(Math.Pow(scaledMassDistance, 2) + Math.Pow(intsStdRatio, 2));

                    if (al < bestDistance)
                    {
                        bestDistance = al;
                        massDistance = Math.Abs(scaledMassDistance);
                        intensityDistance = Math.Abs(intsStdRatio);
                        derivedAtomicMassInPeak = measuredPacket;
                        derivedPeakIntensity = scaledIntensity;
                        measuredIntAbs = packet.Intensity;
                        matchedPacket = packet.OriginalDataIndex;
                        found = true;
                    }
                }
                
                // A packet counts as missed when the best candidate is more than 1 stddev off in
                // mass, in intensity or combined, even if a centroid was found.
                bool missed = massDistance > 1d || intensityDistance > 1d || bestDistance > 1.0d;

                if (found)
                {
                    entry.MatchedPeaks++;
                    entry.IsotopePattern[counter].Matched = true;
                    entry.IsotopePattern[counter].OriginalPeakIndex = matchedPacket;
                    entry.IsotopePattern[counter].MatchMode = missed ? PacketMatchMode.Unmatched : PacketMatchMode.MatchingIonStatistic;
                }

                if (missed)
                {
                    // Expected S/N of the theory peak in measured units. It is used only by the
                    // PenaltyForSignalToNoise mode. An InputNoise of zero gives infinity, which
                    // selects the 4x multiplier.
                    double relativeSignalToNoiseAllowed = theoreticalPacket.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs / this.InputNoise;

                    massDistance = this.GetMissedPacketPenalty(massDistance, relativeSignalToNoiseAllowed);
                    intensityDistance = this.GetMissedPacketPenalty(intensityDistance, relativeSignalToNoiseAllowed);

                    measuredIntAbs = 0;
                }
                else
                {
                    // This branch runs for packets that were not missed, so numberMissed actually
                    // counts matches without penalty; it feeds MatchedWithNoPenalty and the
                    // minimum-packet test below.
                    numberMissed++;
                }

                // right here we are on the way to computing the deviation function
                double contribution = massWeight * massDistance * massDistance + intensityWeight * intensityDistance * intensityDistance;
                double contributionCounter = massWeight + intensityWeight;
                numerator += contribution;
                denominator += contributionCounter;

                if (spectrumDistanceDetails != null)
                {
                    spectrumDistanceDetails.PacketMatchMode(counter, entry.IsotopePattern[counter].MatchMode);
                    spectrumDistanceDetails.TheoreticalMass(counter, atomicMassInPeak);
                    spectrumDistanceDetails.Weight(counter, peakIntensity);
                    spectrumDistanceDetails.OriginalDataIndex(counter, entry.IsotopePattern[counter].OriginalPeakIndex);
                    resultDistance = atomicMassInPeak - derivedAtomicMassInPeak;
                    spectrumDistanceDetails.DeltaMass(counter, resultDistance);
                    resultDistance = derivedPeakIntensity - peakIntensity;
                    spectrumDistanceDetails.DeltaIntPercent(counter, resultDistance);

                    resultDistance = Math.Sqrt((massDistance * massDistance + intensityDistance * intensityDistance) / 2);
                    spectrumDistanceDetails.DistanceFullWeight(counter, resultDistance);
                    int currentMode = missed != false ? 1 : 0;
                    spectrumDistanceDetails.PacketMode(counter, currentMode);

                    resultDistance = Math.Sqrt(contribution);
                    contributionSum = contributionSum + resultDistance;
                    spectrumDistanceDetails.ContributionPercent(counter, resultDistance);

                    double mzError = (ExpectedPpmMassErrorStddev * atomicMassInPeak / 1000000);
                    double intError;
                    if (AbsoluteIntensityErrors)
                    {
                        intError = ExpectedIntensityErrorStddev;
                    }
                    else
                    {
                        intError = ExpectedIntensityErrorStddev * peakIntensity / 100;
                    }

                    intError = intError / entry.NormalizationFactorTheoryAbsToTheoryPercent;
                    double trueMeasI = peakIntensity / entry.NormalizationFactorTheoryAbsToTheoryPercent;
                    MassIntensityBounds bounds = MassIntensityBounds.FromCenterAndDeltas(entry.IsotopePattern[counter].MassTheory, trueMeasI, mzError, intError);
                    spectrumDistanceDetails.DistanceMass(counter, massWeight * massDistance);
                    spectrumDistanceDetails.DistanceIntensity(counter, intensityWeight * intensityDistance);
                    spectrumDistanceDetails.MeasuredIntAbs(counter, measuredIntAbs);
                    spectrumDistanceDetails.ExpectationRect(counter, bounds);
                }
            }
            
            // With fewer than MinNumberCommonPackets unpenalized matches, the distance is forced
            // to 1 instead of being computed.
            if (numberMissed >= MinNumberCommonPackets)
            {
                double patternDistance = Math.Sqrt(denominator);
                resultDistance = Math.Sqrt(numerator) / patternDistance;
            }
            else
            {
                resultDistance = 1;
            }

            if (spectrumDistanceDetails != null)
            {
                spectrumDistanceDetails.OffsetAmu = offset;
                spectrumDistanceDetails.PatternDistance = resultDistance;
                spectrumDistanceDetails.ThresholdTheoryPercent = this.IntensityThresholdPercentTheoryInternal;
                spectrumDistanceDetails.NormFactorMeasured = entry.NormalizationFactorTheoryAbsToMeasuredAbs;
                spectrumDistanceDetails.NormFactorTheory = entry.NormalizationFactorTheoryAbsToTheoryPercent;

                int numberPackets = spectrumDistanceDetails.NumberPackets;
                // The per-packet square-root contributions are rescaled to percentages of their
                // sum. The check skips the rescale when the sum is zero, which avoids a division
                // by zero.
                if (contributionSum > 0)
                {
                    for (int counter = 0; counter < numberPackets; counter++)
                    {
                        // A local keeps resultDistance, the pattern distance stored below.
                        double contributionPercent = spectrumDistanceDetails.ContributionPercent(counter) * 100 / contributionSum;
                        spectrumDistanceDetails.ContributionPercent(counter, contributionPercent);
                    }
                }

                spectrumDistanceDetails.MatchedWithNoPenalty = numberMissed;
            }

            entry.SpectralDistance = resultDistance;
            entry.MatchedWithNoPenalty = numberMissed;
        }

        /// <summary>
        /// Calculate the spectral distance map count statistical
        /// </summary>
        /// <param name="entry">The information about the theoretical pattern</param>
        /// <param name="distanceDetails">The details of the distance functions to return</param>
        /// <param name="offset">The offset in mass to apply to calibrate the masses.</param>
        internal void CalculateSpectralDistanceIonStatistic(SpectralDistanceIntermediateResult entry, SdSpectrumDistanceDetails distanceDetails, double offset)
        {
            int numberMatching;
            int numberMatched = 0;
            double numerator = 0.0;
            double denominator = 0.0;
            double multInt = 1.0d;
            double multMass = 1.0d;
            double normFactMeasAbsToTheoryPercent = entry.NormalizationFactorTheoryAbsToTheoryPercent / entry.NormalizationFactorTheoryAbsToMeasuredAbs;
            double eventualDistance;
            double contributionTotal = 0.0;

            if (MissingPacketPenaltyMode != MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                throw new ApplicationException("This function handles MissingPacketPenaltyMode.PenaltyIonStatistic only. All other modes must be hamdled in function CalculateSpectralDistance");
            }

            numberMatching = 0;

            // find the base peak with max intensity
            int basePeakIndex = -1;
            // The maximum is taken over raw theory intensities, so measIntensityAbsolute below is
            // a percent of the most intense packet.
            double maxTheoryIntensityPcnt = double.MinValue;
            for (int j = 0; j < entry.IsotopePattern.Count; j++)
            {
                if (entry.IsotopePattern[j].IntensityTheory > maxTheoryIntensityPcnt)
                {
                    maxTheoryIntensityPcnt = entry.IsotopePattern[j].IntensityTheory;
                    basePeakIndex = j;
                }
            }

            // This is reached only for an empty pattern.
            if (basePeakIndex < 0)
            {
                throw new ArgumentException("Theoretical pattern does not contain packets");
            }

            foreach (SpecialPacket packet in entry.IsotopePattern)
            {
                // offset to be applied to both mass and distance
                double measMassZeroed = packet.MassMeasured + offset;
                double measIntensityAbsolute = packet.IntensityTheory / maxTheoryIntensityPcnt * 100;

                var intSdPair = this.GetExpectedIntensityError(measIntensityAbsolute, normFactMeasAbsToTheoryPercent, entry.Resolution);
                double intensityStddev = intSdPair.Item1;
                double magAbsVarBase = intSdPair.Item2;

                double concreteStddev = packet.MassTheory / 1e6 * ExpectedPpmMassErrorStddev;

                // now deal with abundance weighting. the abundance is now relative to base pack for uniformit wtih
                // intensity scale
                if (AbundanceWeightedMassError)
                {
                    multInt = packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent / 100;
                }

                if (AbundanceWeightedIntensityError)
                {
                    multMass = packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent / 100;
                }

                double massDistance;
                double intDistance;
                double weightedMassDistance;
                double weightedIntDistance;
                double currentDistance;
                if (
                    packet.MatchMode == PacketMatchMode.MatchingIonStatistic
                    || packet.MatchMode == PacketMatchMode.MatchingButIntensityError
                    || packet.MatchMode == PacketMatchMode.MatchNoisePolicy)
                {
                    massDistance = packet.MassTheory - measMassZeroed;
                    massDistance /= concreteStddev;

                    if (packet.MatchMode == PacketMatchMode.MatchingIonStatistic)
                    {
                        intDistance = (packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs
                                      - packet.IntensityMeasured) / intensityStddev;
                    }
                    else if (packet.MatchMode == PacketMatchMode.MatchingButIntensityError)
                    {
                        // An intensity above the upper limit is capped at a distance of one
                        // stddev.
                        intDistance = 1;
                    }
                    else
                    {
                        intDistance = (packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs
                                      - packet.IntensityMeasured) / intensityStddev;
                    }

                    weightedMassDistance = multInt * massDistance;
                    weightedIntDistance = multMass * intDistance;
                    currentDistance = multInt * massDistance * massDistance + multMass * intDistance * intDistance;

                    numerator += currentDistance;
                    numberMatched += packet.MatchMode == PacketMatchMode.MatchingIonStatistic ? 1 : 0;
                    denominator = denominator + multInt + multMass;
                }
                else
                {
                    // error policy #4: ions not in the real spectrum
                    intDistance = packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToMeasuredAbs / intensityStddev;
                    massDistance = intDistance;

                    weightedMassDistance = (multMass + multInt) / 2 * massDistance;
                    weightedIntDistance = (multMass + multInt) / 2 * intDistance;
                    currentDistance = (multMass + multInt) / 2 * massDistance
                                 * massDistance + (multMass + multInt) / 2 * intDistance * intDistance;

                    numerator += currentDistance;

                    denominator = denominator + multMass + multInt;
                }

                // set distance details
                if (distanceDetails != null)
                {
                    // these values are scaled after the total of the distance function is computed.
                    double normIntTheory = maxTheoryIntensityPcnt * entry.NormalizationFactorTheoryAbsToMeasuredAbs;
                    double theoryIntPcnt = packet.IntensityMeasured / normIntTheory * 100;

                    // scale the normalized theory value so that its abundance follows the measure scan base pack...
                    double normIntMeas = packet.IntensityTheory * entry.NormalizationFactorTheoryAbsToTheoryPercent;

                    distanceDetails.MeasuredIntAbs(numberMatching, packet.IntensityMeasured);
                    distanceDetails.PacketMatchMode(numberMatching, packet.MatchMode);
                    distanceDetails.TheoreticalMass(numberMatching, packet.MassTheory);
                    distanceDetails.Weight(numberMatching, normIntMeas);

                    eventualDistance = packet.MassTheory - measMassZeroed;
                    distanceDetails.DeltaMass(numberMatching, eventualDistance);

                    if (AbsoluteIntensityErrors)
                    {
                        eventualDistance = normIntMeas - theoryIntPcnt;
                    }
                    else
                    {
                        eventualDistance = normIntMeas - theoryIntPcnt;
                        eventualDistance = eventualDistance / normIntMeas * 100;
                    }

                    distanceDetails.DeltaIntPercent(numberMatching, eventualDistance);

                    eventualDistance = Math.Sqrt((massDistance * massDistance + intDistance * intDistance) / 2);
                    distanceDetails.DistanceFullWeight(numberMatching, eventualDistance);
                    int iterationStatus = packet.MatchMode == PacketMatchMode.MatchingIonStatistic ? 0 : 1;
                    distanceDetails.PacketMode(numberMatching, iterationStatus);

                    eventualDistance = Math.Sqrt(currentDistance);
                    contributionTotal += eventualDistance;
                    distanceDetails.ContributionPercent(numberMatching, eventualDistance);
                    
                    distanceDetails.DistanceIntensity(numberMatching, weightedIntDistance);
                    distanceDetails.DistanceMass(numberMatching, weightedMassDistance);
                    double relMeasInt = measIntensityAbsolute / normFactMeasAbsToTheoryPercent;
                    MassIntensityBounds bounds = MassIntensityBounds.FromCenterAndDeltas(packet.MassTheory, relMeasInt, concreteStddev, intensityStddev);
                    distanceDetails.ExpectationRect(numberMatching, bounds);
                    double expectedSn;
                    if (InputNoise <= 0)
                    {
                        expectedSn = 0;
                    }
                    else
                    {
                        expectedSn = relMeasInt / InputNoise;
                    }

                    distanceDetails.SetExpectedSn(numberMatching, expectedSn);
                    distanceDetails.IonStatisticalIntensityVariationAbs(numberMatching, magAbsVarBase);
                    numberMatching++;
                }
            }

            // With fewer than MinNumberCommonPackets ion-statistic matches, the distance is forced
            // to 1.
            if (numberMatched >= MinNumberCommonPackets)
            {
                double distance = Math.Sqrt(denominator);
                eventualDistance = Math.Sqrt(numerator) / distance;
            }
            else
            {
                eventualDistance = 1;
            }

            entry.SpectralDistance = eventualDistance;

            entry.MatchedWithNoPenalty = numberMatched;
            entry.MatchedPeaks = numberMatched;
            // Every packet that is not MatchingIonStatistic counts as penalized, including
            // noise-policy and intensity-error matches.
            entry.MatchedWithPenalty = entry.IsotopePattern.Count - numberMatched;

            if (distanceDetails != null)
            {
                distanceDetails.MatchedWithNoPenalty = numberMatched;
                distanceDetails.OffsetAmu = offset;
                distanceDetails.PatternDistance = eventualDistance;
                distanceDetails.ThresholdTheoryPercent = this.IntensityThresholdPercentTheoryInternal;
                distanceDetails.NormFactorMeasured = entry.NormalizationFactorTheoryAbsToMeasuredAbs;
                distanceDetails.NormFactorTheory = entry.NormalizationFactorTheoryAbsToTheoryPercent;

                int numberIso = distanceDetails.NumberPackets;
                if (contributionTotal > 0)
                {
                    for (int counter = 0; counter < numberIso; counter++)
                    {
                        eventualDistance = distanceDetails.ContributionPercent(counter) * 100 / contributionTotal;
                        distanceDetails.ContributionPercent(counter, eventualDistance);
                    }
                }
            }
        }

        // code to calculate the spectrum distance using explicitly presubmitted un-validated
        // isotope patterns.
        internal SpectralDistanceIntermediateResult CompareTheoryWithMeasuredPattern(
            out SdSpectrumDistanceDetails details,
            double[] theoreticalMasses,
            double[] theoreticalIntensities)
        {
            // A placeholder composition label; the resolution comes from the internal Resolution
            // property.
            var entry = new SpectralDistanceIntermediateResult { StrippedComposition = "Formula", Resolution = Resolution };
            entry.IsotopePattern = AddTheoreticalPattern( theoreticalMasses, theoreticalIntensities);

            // move on to the next result early...
            if (entry.IsotopePattern.Count == 0)
            {
                details = new SdSpectrumDistanceDetails(0);
                return entry;
            }

            // FindMatchingPackets runs twice. Each run increments MeasuredNonZeroIntensityPackets
            // for every match, so that count includes both passes.
            this.FindMatchingPackets(entry);

            // fill in the result so it can be used
            details = new SdSpectrumDistanceDetails(entry.IsotopePattern.Count);

            this.FindMatchingPackets(entry);

            double autoCalAm;
            if (DynamicA0Recalibration)
            {
                // The offset uses the first packet. If that packet was unmatched and its
                // MassMeasured was left at 0, the offset equals its theory mass.
                autoCalAm = -(entry.IsotopePattern[0].MassMeasured - entry.IsotopePattern[0].MassTheory);
            }
            else
            {
                autoCalAm = 0.0;
            }

            entry.CalculateNormalizationFactor(NormalizationMode);
            if (MissingPacketPenaltyMode == MissingPacketPenaltyMode.PenaltyIonStatistic)
            {
                this.CalculateSpectralDistanceIonStatistic(entry, details, autoCalAm);
            }
            else
            {
                this.CalculateSpectralDistance(entry, details, autoCalAm);
            }
            
            return entry;
        }
    }
}
