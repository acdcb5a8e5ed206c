using System;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Class implementing peak prediction
    /// </summary>
    [Serializable]
    public class Simulation
    {
        /// <summary>
        /// Concentration levels for the adduct particles
        /// </summary>
        public enum Concentration
        {
            /// <summary>
            /// One
            /// </summary>
            One,
            /// <summary>
            /// Hundred
            /// </summary>
            Hundred,
            /// <summary>
            /// Low
            /// </summary>
            Low,
            /// <summary>
            /// High
            /// </summary>
            High
        }

        /// <summary>
        /// Selects the output style of the results. 
        /// </summary>
        public enum OutputStyle
        {
            /// <summary>
            /// Basic pattern.
            /// If you are using the Pattern output style, the results are returned in the theoretical pattern of the molecule.
            /// This is different from the old MS-Isotope algorithm that only returned the first X peaks in the pattern.
            /// MS-Simulate returns the entire theoretical pattern of every molecule and every mixture in whatever format it
            /// requires to represent the complete distribution. No peaks are discarded. It now may also output fractional
            /// masses if internal isotope descriptions are requested.
            /// </summary>
            Pattern,
            /// <summary>
            /// Profile data.
            /// You can also select Profile, which returns results in the form of profile data. This is the entire
            /// theoretical profile of the ion(s). Finally, you can choose Centroid which returns centroid data.
            /// Note that profile and centroid data produce extra points in the output compared to MS-Isotope. In MS-Isotope,
            /// if a bin contained closely spaced peaks, the entire bin was output even if only one of the points had
            /// a significant abundance value. This error has been corrected with MS-Simulate. Now no points are output
            /// that have an abundance less than 1 part per million.
            /// </summary>
            Profile,
            /// <summary>
            /// Centroided results
            /// </summary>
            Centroid
        }

        /// <summary>
        /// Merge tolerance
        /// </summary>
        private const double MergeTolerance = 1e-7;

        /// <summary>
        /// A table of isotopes and their abundances used for mass calculations
        /// </summary>
        private IElementTable _elementTable;

        private double _averageIsotopeMass;

        private double _largestIsotopeMass;

        private double _maxMass;

        private double _minMass;

        /// <summary>
        /// Returns the average isotope mass of the last molecule simulated.
        /// </summary>
        public double AverageIsotopeMass => _averageIsotopeMass;

        /// <summary>
        /// Gets the buffers allocated. 
        /// (Only used if UseBufferPooling is on)
        /// </summary>
        public static int BuffersAllocated => ProfileBufferPool.Allocations;

        /// <summary>
        /// Power series optimization used for profile generation.
        /// </summary>
        private int _profileGenerationPowerSeriesOptimization;

        ///<summary>
        /// Setup windows and such
        ///</summary>
        public Simulation()
        {
            Adduct = string.Empty;
            AdductConcentration = Concentration.One;
            CentroidAlgorithm = CentroidAlgorithm.Quadratic;
            Charge = 1;
            FormulaToSimulate = string.Empty;
            MergeWidth = 3.0;
            PeakShape = PeakShape.Gaussian;
            PeakWidth = 0.05;
            ResolvingPower = 1000;
            SamplesPerPeak = 8;
            Style = OutputStyle.Pattern;
            ValleyDefinition = ValleyDefinition.Peak_Detect;
            // The default profile settings are set here; the profile builder is configured again
            // from these properties on each run.
            PeakShapeCutoff = 0.00000001;
            SortBeforeProfile = true;
            PatternOptimizations = new DistributionOptimizations();
            ScalePattern = true;
            IncludeIsotopeDescriptionsWithPattern = true;
        }

        /// <summary>
        /// Elemental table to use. If none is specified then the following default elemental table is used.
        /// http://www.ciaaw.org/atomic-masses.htm
        /// http://www.sisweb.com/referenc/source/exactmaa.htm
        /// </summary>
        public IElementTable AbundanceData
        {
            // The default table is created on first read and kept; assigning null brings the
            // default back on the next read.
            get =>
                _elementTable
                ??
                (_elementTable = new ProteinElements());
            set => _elementTable = value;
        }

        /// <summary>
        /// String representation of adduct particles that can occur randomly during the formation of the ion.
        /// Useful for a user-created group of atoms where where capping is needed,
        /// but vapor-bound protons from the environment might uncap the molecule at a randomly spaced interval.
        /// The concentration property determines how often the random capping occurs.
        /// </summary>
        public string Adduct { get; set; }

        /// <summary>
        /// Level of concentration for the adduct particles in the adduct string property.
        /// </summary>
        public Concentration AdductConcentration { get; set; }

        /// <summary>
        /// For peptides, decide whether or not to compute with a water molecule.
        /// </summary>
        public bool AddWater { get; set; }

        /// <summary>
        /// Get the largest isotope mass of the last molecule simulated.
        /// </summary>
        public double LargestIsotopeMass => _largestIsotopeMass;

        ///<summary>
        /// The number of bin divisions
        ///</summary>
        public int BinDivisions { get; set; }

        /// <summary>
        /// Algorithm to use for computing centroid masses/abundances, if Centroid output format has been selected.
        /// </summary>
        public CentroidAlgorithm CentroidAlgorithm { get; set; }

        /// <summary>
        /// Charge state of the output
        /// </summary>
        public int Charge { get; set; }
        /// <summary>
        /// All charge width for charge distribution
        /// </summary>
        public int ChargeWidth { get; set; }

        /// <summary>
        ///  Turn on exponential scan [ScanIndex] access time optimization for CreateExact.
        ///  This speeds up access to scan data and allows for
        ///  O(1) lookup table into scan at a cost of extra memory use which is proportional to dynamic range and resolution.
        /// </summary>
        public bool ExponentialScan { get; set; }

        /// <summary>
        /// Enhances computational speed but discards mass and abundance information and only
        /// outputs the centroid.
        /// </summary>
        public bool FastCentroidMode { get; set; }

        /// <summary>
        /// The formula to simulate centered assuming no isotopic substitution
        /// Formula type, isotopic substitution is not permitted when simulating a formula
        /// </summary>
        public string FormulaToSimulate { get; set; }

        /// <summary>
        /// If true the AtomIsotopes function will included in the SimulationResult as IsotopeDetail string.
        /// </summary>
        public bool IncludeIsotopeDescriptionsWithPattern { get; set; }

        ///<summary>
        /// Threshold above which mass data will be output in percent of theoretical maximum (useful to start anywhere from 0% to 100%)
        ///</summary>
        public double IntensityThresholdPercentTheoryInternal { get; set; }

        ///<summary>
        /// Specify that a peptide chain is being simulated
        ///</summary>
        public bool IsPeptide { get; set; }

        ///<summary>
        /// Returns the maximum mass of the simulated ion.
        ///</summary>
        public double MaxMass => _maxMass;

        ///<summary>
        /// If true, do not compute fine structure of the pattern
        ///</summary>
        public bool MergeClosePatternPeaks { get; set; }

        /// <summary>
        /// Full width at 10% maximum. This is used for threshold detection
        /// and closely spaced m/z sampling. The higher the number the more
        /// bleedover or interdependent the masses will be that are output.
        /// Purely centroiding algorithms probably should not set this property.
        /// </summary>
        public double MergeWidth { get; set; }

        ///<summary>
        /// Returns the minimum mass of the simulated ion.
        ///</summary>
        public double MinMass => _minMass;

        /// <summary>
        /// Even if the ion is heavily multiply unprotonated or a mixture is being estimated, don't
        /// worry about this allowing the computations to proceed much faster but might miss parse
        /// errors or give incorrect answers for molecules with such properties.
        /// </summary>
        public bool NoMixtureChecks { get; set; }

        ///<summary>
        /// Normalize the peak abundance sum to 1.
        ///</summary>
        public bool NormalizeAbundanceSum { get; set; }

        /// <summary>
        /// Distribution computation optimizations.
        /// Defaults to:
        /// FinalIonLimit = 100;
        /// GenerationPowerSeriesOptimization = 80;
        /// DynamicRangeLimit = 0.000001;
        /// </summary>
        public DistributionOptimizations PatternOptimizations { get; set; }

        /// <summary>
        /// Peak shape to simulate, which helps filter the data into something easier to view at a higher resolution,
        /// or with the use of profile data and centroiding algorithms.
        /// </summary>
        public PeakShape PeakShape { get; set; }

        /// <summary>
        /// When using any peak shape that is has a base... Gaussian, Lorentzian, the peak will come to a near zero value
        /// after spanning some distance. This sets the peak value below which the spanning of the peak should stop in milliDaltons.
        /// </summary>
        public double PeakShapeCutoff { get; set; }

        /// <summary>
        /// Shape of the peak. Peaks can be output as profiles (smoothed) or
        /// centroided (identified flat topped or apex peaks) via a variety of algorithms.
        /// </summary>
        public double PeakWidth { get; set; }

        ///<summary>
        /// Use thread pool to simulate distribution (experimental)
        ///</summary>
        public bool PipelinedMode { get; set; }

        /// <summary>
        /// The current profile creator
        /// </summary>
        public IProfileCreator? ProfileCreator { get; set; }

        /// <summary>
        /// Passed to distribution computation to possibly smooth the resultant pattern.
        /// (STANDARD PROPERTY)
        /// 0 = quadratic, 1 = cubic, 2 = quartic, 3 = sqrt(n), 4 = n ln(n), 99 = custom by setting Power Series Coefficients.
        /// </summary>
        public int ProfileGenerationPowerSeriesOptimization
        {
            get => _profileGenerationPowerSeriesOptimization;
            set => _profileGenerationPowerSeriesOptimization = value;
        }

        /// <summary>
        /// Limit for the amount of data that would be returned in profile mode.
        /// Defaults to 20,000,000
        /// Should be high to get accurate results.
        /// </summary>
        public int MaxProfileScanPoints { get; set; } = 20_000_000;

        /// <summary>
        /// Resolving power setting
        /// </summary>
        public int ResolvingPower { get; set; }

        /// <summary>
        /// Used to generate profile data with over-sampling, final results can be reduced using centroiding by setting
        /// the CentroidAlgorithm value to anything other than none.
        /// </summary>
        public int SamplesPerPeak { get; set; }

        ///<summary>
        /// Scale the pattern with a multiplier of one million
        ///</summary>
        public bool ScalePattern { get; set; }

        /// <summary>
        /// Sort input masses for distribution by mass before computing the profile
        /// Helps to reduce staggered peaks when rebinning, only used in profile mode
        /// </summary>
        public bool SortBeforeProfile { get; set; }

        /// <summary>
        /// Output Style of the data deconvoluted and computed.
        /// </summary>
        public OutputStyle Style { get; set; }

        /// <summary>
        /// Should buffers get pooled and reused between calls
        /// </summary>
        public bool UseBufferPooling { get; set; }

        /// <summary>
        /// Algorithm to use in mass scanning for ion detection in the profile data.
        /// </summary>
        public ValleyDefinition ValleyDefinition { get; set; }

        /// <summary>
        /// Determines the weighted average mass of the simulation data points
        /// </summary>
        /// <param name="simulation">simulation results</param>
        /// <returns>weighted average mass</returns>
        public static double AverageMass(SimulationResult[] simulation)
        {
            if (simulation == null)
            {
                return 0;
            }
            double totalAbundance = 0, totalMass = 0;

            for (var index = 0; index < simulation.Length; index++)
            {
                totalMass += simulation[index].Abundance * simulation[index].Mass;
                totalAbundance += simulation[index].Abundance;
            }
            // An empty array, or one whose abundances sum to zero, gives 0/0, which is NaN.
            return totalMass / totalAbundance;
        }

        /// <summary>
        /// Determines the weighted average mass of the simulation data points
        /// </summary>
        /// <param name="pattern">Basic pattern results from the simulation</param>
        /// <returns>weighted average mass</returns>
        public static double AverageMass(BasicPatternResult pattern)
        {
            if (pattern == null)
            {
                return 0;
            }
            double totalAbundance = 0, totalMass = 0;

            // A failed pattern returns 0, the same value as a null pattern.
            if (!pattern.Success)
            {
                return 0;
            }

            PatternPoint[] result = pattern.Pattern;
            for (int index = 0; index < result.Length; index++)
            {
                totalMass += result[index].Abundance * result[index].Mass;
                totalAbundance += result[index].Abundance;
            }
            return totalMass / totalAbundance;
        }

        ///<summary>
        /// Clear the unused buffers held for future use by the simulator object
        ///</summary>
        public static void ClearCaches()
        {
            ProfileBufferPool.Clear();
            ElementDistribution.ClearCutoffCache();
        }

        ///<summary>
        /// Analyze the formula to get mass and other statistics without actually simulating it
        ///</summary>
        ///<returns></returns>
        public FormulaStatistics Analyze()
        {
            FormulaStatistics results = default(FormulaStatistics);
            // Asks for stats and the parsed element text but not for results, so no distribution
            // is computed.
            if (InternalSimulate(out _, out _minMass, out _maxMass, out var parsedElements, false, true))
            {
                results.AverageIsotopeMass = AverageIsotopeMass;
                results.LargestIsotopeMass = LargestIsotopeMass;
                results.Elements = parsedElements;
            }

            return results;
        }

        /// <summary>
        /// Get the mixture components that are being simulated.
        /// </summary>
        /// <returns>mixture component list for the current formula</returns>
        public MixtureComponent[] GetMixtureComponents()
        {
            return MixtureComponent.GetMixtureComponents(FormulaToSimulate);
        }

        ///<summary>
        /// Simulate the formula using the current parameters
        ///</summary>
        public SimulationResult[] Simulate()
        {
            // The mass window is written to this instance on every call, even when no ions are
            // produced.
            InternalSimulate(out var scan, out _minMass, out _maxMass, out _, true, false);
            return scan;
        }

        /// <summary>
        /// Simulate a pattern directly from the formula. This is fast.
        /// </summary>
        /// <returns>the computed pattern</returns>
        public BasicPatternResult SimulateBasicPattern()
        {
            _averageIsotopeMass = 0;
            _largestIsotopeMass = 0;
            Distribution distribution = new Distribution
            {
                Optimizations = PatternOptimizations
            };
            AminoAcidParser aminoAcidParser = null;
            FormulaParser formulaParser = new FormulaParser(AbundanceData);
            // A charge width of 0 means the basic pattern uses only the initial charge state and
            // no distribution.
            ChargeData chargeData = new ChargeData(Charge, 0);
            int electrons = chargeData.InitialElectrons;
            AdductData adductData = new AdductData(AdductConcentration == Concentration.One, AdductConcentration == Concentration.Hundred, electrons);
            int adductLimit = adductData.AdductLimit;
            ElementList parsedElements = ParseElements(FormulaToSimulate, adductLimit, formulaParser, electrons, ref aminoAcidParser);
            if (parsedElements == null)
            {
                return new BasicPatternResult { Success = false };
            }
            ElementList.CalculateStatsFast(parsedElements, Charge, out _averageIsotopeMass, out _largestIsotopeMass);
            PatternPointPublisher publisher = new PatternPointPublisher();
            distribution.ComputeDistribution(parsedElements, publisher);
            PatternPoint[] results = publisher.Results;
            long totalIons = publisher.Ions;
            if (totalIons > 0)
            {
                // The sort covers only the first totalIons entries, because the publisher buffer
                // may be longer than that.
                PatternPoint.SortInMassOrder(results, 0, (int)totalIons, true);
                results = ApplyCharges(results, totalIons, electrons);
                return new BasicPatternResult { Success = true, Pattern = results };
            }

            return new BasicPatternResult { Success = false };
        }

        internal static Range CreateMassWindow(double lowMass, double highMass, double massWindowScale)
        {
            double massSpan = highMass - lowMass;
            // Worked example: for masses 1000 to 1010 with scale 0.03, the addend is 0.3, which
            // gives the window 999.7 to 1010.3.
            double addend = massSpan * massWindowScale;
            double windowMin = lowMass - addend;
            // The low end is clamped at 0, so the window is not symmetric when the span is large
            // next to lowMass.
            if (windowMin < 0)
            {
                windowMin = 0;
            }

            return new Range(windowMin, highMass + addend);
        }

        /// <summary>
        /// Special use double to simpleData where the simple data is being scared by a small mass
        /// </summary>
        /// <param name="electrons">electrons to apply</param>
        /// <param name="result">results from distribution</param>
        /// <param name="distributionData">data to process from distribution</param>
        /// <param name="combinedData">combined results</param>
        /// <param name="combinedDataIndex">data index of the combined results</param>
        /// <param name="abundanceMultiplier">multiplier for abundance</param>
        /// <returns>count of processed points</returns>
        private static int ApplyCharges(int electrons, DistributionResult result, SimulationResult[] distributionData,
            SimulationResult[] combinedData, ref int combinedDataIndex, double abundanceMultiplier)
        {
            int count;
            if (electrons == 0)
            {
                long localIons = result.NumberOfIonsCalculated;
                // With a multiplier of effectively 1, a block copy takes the place of the
                // per-point loop.
                if (Math.Abs(abundanceMultiplier - 1.0) < 1e-10)
                {
                    // Source and destination use the same start index because the new points sit
                    // at the front of both arrays.
                    Array.Copy(distributionData, combinedDataIndex, combinedData, combinedDataIndex, localIons);
                    combinedDataIndex += (int)localIons;
                    count = (int)localIons;
                }
                else
                {
                    count = 0;
                    while (count < localIons)
                    {
                        combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                        combinedData[combinedDataIndex].Mass = distributionData[combinedDataIndex].Mass;
                        count++;
                        combinedDataIndex++;
                    }
                }
            }
            else
            {
                int abs = Math.Abs(electrons);
                // 0.0005484 is the mass of one electron.
                double multiplierMass = ((electrons)) * 0.0005484;
                if (abs == 1)
                {
                    long ionsCalculated = result.NumberOfIonsCalculated;
                    count = 0;
                    while (count < ionsCalculated)
                    {
                        combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                        combinedData[combinedDataIndex].Mass = distributionData[combinedDataIndex].Mass - multiplierMass;
                        count++;
                        combinedDataIndex++;
                    }
                }
                else
                {
                    long ionsCalculated = result.NumberOfIonsCalculated;
                    int limit = combinedDataIndex + (int)ionsCalculated;
                    // The reciprocal is computed once, so each point needs a multiply instead of a
                    // divide.
                    double divisor = 1.0 / (double)abs;
                    if (abundanceMultiplier == 1.0)
                    {
                        // This loop writes three points per pass and stops two points short of the
                        // limit; the tail loop below writes whatever is left over.
                        int smallerLimit = limit - 2;
                        while (combinedDataIndex < smallerLimit)
                        {
                            combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                            combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - multiplierMass) * divisor;
                            combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                            combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - multiplierMass) * divisor;
                            combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                            combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - multiplierMass) * divisor;
                        }
                        while (combinedDataIndex < limit)
                        {
                            combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance;
                            combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex++].Mass - multiplierMass) * divisor;
                        }
                    }
                    else
                    {
                        while (combinedDataIndex < limit)
                        {
                            combinedData[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                            combinedData[combinedDataIndex].Mass = (distributionData[combinedDataIndex].Mass - multiplierMass) * divisor;
                            combinedDataIndex++;
                        }
                    }
                    count = (int)ionsCalculated;
                }
            }

            return count;
        }

        private static long CalculateZerosToRemoveFromProfile(long totalIons, SimulationResult[] distributionData, out int skippedZeros)
        {
            int zeroRemover = 0;
            int zeroCount = 0;
            for (int index = 0; index < totalIons; index++)
            {
                // Only the third and later zeros in a run are counted, so two zeros stay on each
                // side of a peak to keep the profile baseline.
                if (distributionData[index].Abundance == 0)
                {
                    zeroCount++;
                    if (zeroCount >= 3)
                    {
                        zeroRemover++;
                    }
                }
                else
                {
                    zeroCount = 0;
                }
            }

            skippedZeros = zeroRemover;
            // Worked example: with abundances 5,0,0,0,0,7 there are two removable zeros, so 6
            // points become 4.
            return totalIons - zeroRemover;
        }

        /// <summary>
        /// Sometimes multiple points will have the same mass.  This can be detrimental to the centroiding algorithm
        /// and therefor cause problems such as duplicate masses with two different abundances.  The abundances are
        /// then additional, and the extra mass point is removed.
        /// </summary>
        /// <param name="oldData">old data to merge</param>
        /// <param name="totalIons">the ion count</param>
        /// <param name="newIons">new merged ion count</param>
        /// <returns>merged point data</returns>
        private static SimulationResult[] MergeClosePatternPoints(SimulationResult[] oldData, long totalIons, ref long newIons)
        {
            int looper = 0;
            SimulationResult[] newData = new SimulationResult[totalIons];
            int counter = 0;
            // Reads oldData[0] without checking, so totalIons must be at least 1; callers reach
            // this only when totalIons is not 0.
            newData[counter] = oldData[0];
            while (looper++ < (totalIons - 1))
            {
                // Each point is compared with the one just before it in the input, so a chain of
                // near-equal masses folds into a single point at the first mass; the input must
                // already be sorted by mass.
                if (Math.Abs(oldData[looper - 1].Mass - oldData[looper].Mass) < MergeTolerance)
                {
                    newData[counter].Abundance += oldData[looper].Abundance;
                    continue;
                }

                counter++;
                newIons++;

                newData[counter] = oldData[looper];
            }
            // The returned array keeps the full input length, and only the first newIons entries
            // are valid.
            return newData;
        }

        /// <summary>
        /// Apply the electron multipliers to the results
        /// /charge and -0.0005484*charge
        /// </summary>
        private PatternPoint[] ApplyCharges(PatternPoint[] results, long totalIons, int electrons)
        {
            if (electrons == 0)
            {
                // With no charge, the array is only trimmed; any other electron count always gets
                // a new array of exactly totalIons points.
                if (totalIons < results.Length)
                {
                    Array.Resize(ref results, (int)totalIons);
                }

                return results;
            }

            int abs = Math.Abs(electrons);
            PatternPoint[] newResults = new PatternPoint[totalIons];
            double multiplierMass = electrons * 0.0005484;
            if (abs == 1)
            {
                for (int looper = 0; looper < totalIons; looper++)
                {
                    newResults[looper].Abundance = results[looper].Abundance;
                    newResults[looper].Mass = results[looper].Mass - multiplierMass;
                }
            }
            else
            {
                for (int looper = 0; looper < totalIons; looper++)
                {
                    newResults[looper].Abundance = results[looper].Abundance;
                    newResults[looper].Mass = (results[looper].Mass - multiplierMass) / abs;
                }
            }

            return newResults;
        }

        /// <summary>
        /// With the resultant output of the distribution, convert the data into the output type passed and string information
        /// desired.  Returns a string of the columns and histogram plot data if requested in addition to the profile
        /// data for the distribution.
        /// </summary>
        /// <param name="builder">profile builder</param>
        /// <param name="newIons">the ion count</param>
        /// <param name="simulationResults">the simulation results to convert</param>
        /// <param name="distributionData">the resulting conversion</param>
        /// <param name="compressedIons">the resulting number of the ions</param>
        /// <param name="dataIsSorted">indicates if the data is sorted</param>
        private void ConvertScanToProfile(
            ProfileBuilder builder,
            long newIons,
            SimulationResult[] simulationResults,
            out SimulationResult[]? distributionData,
            out long compressedIons,
            bool dataIsSorted)
        {
            builder.InputData(simulationResults, newIons, dataIsSorted);
            builder.ValleyDefinition = ValleyDefinition;
            builder.PeakWidth = PeakWidth; //FWTM for peak detection and centroiding = lowest peak width
            builder.SamplesPerSimulatedPeak =
                SamplesPerPeak; // gaussian simulation sample rate to reduce super sampling by removing extra data after computation.
            builder.Algorithm(CentroidAlgorithm, MergeWidth);
            builder.ResolvingPower = ResolvingPower;
            builder.SimulatedPeakShape = PeakShape;
            if (builder.CreateProfile())
            {
                distributionData = builder.OutputData();
                compressedIons = builder.MassesAboveLimit();
            }
            else
            {
                distributionData = null;
                compressedIons = 0;
            }
        }

        private SimulationResult[] CreateMassWindow(
            ref double minMass,
            ref double maxMass,
            long totalIons,
            SimulationResult[] newData)
        {
            // window
            if (newData.Length > 0)
            {
                double tempMassMin = newData[0].Mass;
                // Uses the last valid point, not the array end, since newData may be longer than
                // totalIons.
                double tempMassMax = newData[totalIons - 1].Mass;
                // OK to use smaller window for profile which causes less data leakage unless the masses needed to be centroided at the edge of the window
                double massWindowScale = (Style == OutputStyle.Centroid) || (Style == OutputStyle.Pattern) ? 0.03 : 0.015;
                Range results = CreateMassWindow(tempMassMin, tempMassMax, massWindowScale);
                minMass = results.Low;
                maxMass = results.High;
            }

            return newData;
        }

        private void CreateScan(
            ref SimulationResult[]? scan,
            ref double minMass,
            ref double maxMass,
            ProfileBuilder builder,
            ref long totalIons,
            ref SimulationResult[] oldData)
        {
            builder.CentroidResults = Style != OutputStyle.Profile;
            builder.ExponentialScan = ExponentialScan;

            SimulationResult[] data;
            long compressedIons;
            if (Style == OutputStyle.Pattern)
            {
                SimulationResult.SortInMassOrder(oldData, 0, (int)totalIons);
                // Starts at 1 because the merge counts only the points that follow the first one.
                long localTotalIons = 1;
                SimulationResult[] newData;
                // Isotope descriptions are per point, so merging only happens when they are not
                // requested.
                if (MergeClosePatternPeaks && !IncludeIsotopeDescriptionsWithPattern)
                {
                    newData = MergeClosePatternPoints(oldData, totalIons, ref localTotalIons);
                }
                else
                {
                    newData = oldData;
                    localTotalIons = totalIons;
                }

                // Clears the caller's reference so the unsorted array can be released before
                // building output.
                oldData = null;
                builder.InputData(newData, localTotalIons, true);
                data = builder.CentroidOutputData();
                compressedIons = builder.MassesAboveLimit();
            }
            else
            {
                if (SortBeforeProfile)
                {
                    // if centroiding the built bins here
                    if (totalIons < oldData.Length)
                    {
                        // Trimming first means the sort does not pull unused trailing entries into
                        // the valid range.
                        Array.Resize(ref oldData, (int)totalIons);
                    }

                    SimulationResult.SortInMassOrder(oldData, 0, oldData.Length);

                    // Couple of issues in splitting up long charged states by pulling isotopes from other charge states just because they are in the appropriate range for the m/z range.
                    // Thus when sorted charge really needs to be included to fix the interleave situation.  A better solution is to either sort by more than pure m/z or change the charge
                    // computation to a foreach loop and sort and backfill the results of that charge state into the array for vectoring the next charge states computations.

                    // HEURISTIC, Sort can cause staggered profile data since it sorts the mass/abundance uneven on some charge states, for that condition
                    // charge must be included in the sort with mass... That will not be implemented since we want to show an ideal output.
                    long localTotalIons = 1;
                    SimulationResult[] newData = MergeClosePatternPoints(oldData, totalIons, ref localTotalIons);
                    oldData = null;
                    ConvertScanToProfile(builder, localTotalIons, newData, out data, out compressedIons, true);
                }
                else
                {
                    // if centroiding the built bins here
                    ConvertScanToProfile(builder, totalIons, oldData, out data, out compressedIons, false);
                }
            }

            // Remove the zeros
            // this sets totalIons, dataArray
            if (data != null)
            {
                SimulationResult[] newData = RemoveZeros(out totalIons, data, compressedIons);
                scan = CreateMassWindow(ref minMass, ref maxMass, totalIons, newData);
            }
        }

        private bool InternalSimulate(
            out SimulationResult[]? scan,
            out double minMass,
            out double maxMass,
            out string? parsedElements,
            bool makeResults,
            bool parsedElementsRequired)
        {
            scan = null;
            minMass = 0;
            // These defaults stay in place when no ions are produced, because the mass window is
            // only set from data.
            maxMass = 1000;
            _averageIsotopeMass = 0;
            _largestIsotopeMass = 0;
            parsedElements = string.Empty;

            //Don't use mix definitions if we are in no mixtures mode
            bool mixture = NoMixtureChecks != true &&
                           ElementTableBase.IndexOf(FormulaToSimulate, '+') != -1;

            Distribution distribution = new Distribution
            {
                Optimizations = PatternOptimizations
            };
            using var builder = new ProfileBuilder();
            builder.NormalizeAbundanceSum = NormalizeAbundanceSum;
            builder.PeakShapeCutoff = PeakShapeCutoff;
            builder.FastCentroidMode = FastCentroidMode;
            builder.PowerSeriesOptimization = ProfileGenerationPowerSeriesOptimization;
            builder.MaxProfileScanPoints = MaxProfileScanPoints;
            builder.UseBufferPooling = UseBufferPooling;
            builder.BinDivisions = BinDivisions;
            builder.ProfileCreator = ProfileCreator;
            builder.DynamicRangeLimit = PatternOptimizations.DynamicRangeLimit;
            builder.IntensityThresholdPercentTheoryInternal = IntensityThresholdPercentTheoryInternal;
            // Pipelined mode is used only when results are wanted, and it goes around both the
            // mixture path and the charge distribution loop.
            if (PipelinedMode && makeResults)
            {
                scan = SimulatePipelined(FormulaToSimulate, builder, distribution, ref minMass, ref maxMass);
                return true;
            }

            if (mixture)
            {
                return SimulateMixture(GetMixtureComponents(), ref scan, ref minMass, ref maxMass, distribution, builder, makeResults);
            }

            SimulationResult[]? oldData = SimulatePatternWithChargeDistribution(FormulaToSimulate, distribution, out var totalIons, makeResults, out parsedElements, parsedElementsRequired);

            if (totalIons != 0)
            {
                CreateScan(ref scan, ref minMass, ref maxMass, builder, ref totalIons, ref oldData);
            }

            return true;
        }

        private ElementList ParseElements(
            string workingIon,
            int adductLimit,
            FormulaParser formulaParser,
            int electrons,
            ref AminoAcidParser aminoAcidParser)
        {
            ElementList parsedElements;
            if (IsPeptide)
            {
                if (aminoAcidParser == null)
                {
                    aminoAcidParser = new AminoAcidParser(AbundanceData);
                }

                parsedElements = aminoAcidParser.ParsePeptide(workingIon, Adduct, electrons, adductLimit, AddWater);
            }
            else
            {
                string trimmedCentering = workingIon.Trim();
                parsedElements = formulaParser.DevelopElementStructuresFromString(trimmedCentering, Adduct, electrons, adductLimit, false);
            }
            return parsedElements;
        }

        private SimulationResult[] RemoveZeros(out long totalIons, SimulationResult[] distributionData, long compressedIons)
        {          
            totalIons = compressedIons;
            int scansRemoved = 0;

            if (Style == OutputStyle.Profile)
            {
                totalIons = CalculateZerosToRemoveFromProfile(totalIons, distributionData, out scansRemoved);
            }

            // The multiplier is applied only inside the compaction loop; the other path scales in
            // place below.
            double multiplier = ScalePattern ? 1e6 : 1;

            // Profile compaction: in a run of zeros, only the first two get their own slot, and
            // any later zeros move the second slot's mass forward. The run therefore ends on a
            // zero at the last zero mass, right before the next peak.
            if (scansRemoved != 0)
            {
                SimulationResult[] newData = new SimulationResult[totalIons];
                int newIndex = 0;
                int zeroConsec = 0;
                for (int looper = 0; looper < compressedIons; looper++)
                {
                    if (distributionData[looper].Abundance == 0)
                    {
                        zeroConsec++;
                        if (zeroConsec < 3)
                        {
                            newData[newIndex].Abundance = 0;
                            newData[newIndex].Mass = distributionData[looper].Mass;
                            newIndex++;
                        }
                        else
                        {
                            newData[newIndex - 1].Mass = distributionData[looper].Mass;
                        }
                    }
                    else
                    {
                        zeroConsec = 0;
                        newData[newIndex].Abundance = distributionData[looper].Abundance * multiplier;
                        newData[newIndex].Mass = distributionData[looper].Mass;
                        newIndex++;
                    }
                }

                return newData;
            }

            // scaling
            // It is 10^6 times larger than theoretical with ScalePattern on, 0.050 should be the abundance of the 13C/12C.

            if (ScalePattern)
            {

                for (int index = 0; index < totalIons; index++)
                {
                    // Scale simulation output by the constant.
                    distributionData[index].Abundance = distributionData[index].Abundance * 1e6;
                }
            }

            // When no trimming is needed, the input array is returned as is, already scaled in
            // place.
            if (totalIons == (uint)distributionData.Length)
            {
                return distributionData;
            }

            SimulationResult[] newDataArray = new SimulationResult[totalIons];
            Array.Copy(distributionData, newDataArray, totalIons);

            return newDataArray;
        }

        /// <summary>
        /// Copies scaled/charged multiplier data onto the new array.
        /// </summary>
        /// <param name="totalIons">total ion count</param>
        /// <param name="oldData">the old data</param>
        /// <param name="multiplier">multiplier</param>
        /// <param name="ionsCalculatedByDistribution">calculated ion count</param>
        /// <param name="distributionData">distribution data</param>
        /// <param name="newData">output new data</param>
        private void ScaleAndAppendMixtureComponent(long totalIons, SimulationResult[]? oldData, double multiplier, long ionsCalculatedByDistribution,
            SimulationResult[] distributionData, SimulationResult[] newData)
        {
            // Copy over the scaled, newData first then the old data if there was any
            int index = 0;
            int newArrayIndex = 0;

            // This one is faster than adding the if for empty or not
            bool spitBackIsotopicDetails = (Style == OutputStyle.Pattern) && IncludeIsotopeDescriptionsWithPattern;

            // Scaled copy
            int looper = 0;
            while (looper < ionsCalculatedByDistribution)
            {
                newData[newArrayIndex].Abundance = distributionData[index].Abundance * multiplier;
                newData[newArrayIndex].Mass = distributionData[index].Mass;
                newData[newArrayIndex].Charge = distributionData[index].Charge;
                if (spitBackIsotopicDetails)
                {
                    newData[newArrayIndex].InternalIsotopes = distributionData[index].InternalIsotopes;
                }

                looper++;
                newArrayIndex++;
                index++;
            }

            // Old data copy if present
            int oldArrayIndex = 0;
            if (oldData != null)
            {
                while (looper < totalIons)
                {
                    newData[newArrayIndex] = oldData[oldArrayIndex];
                    looper++;
                    newArrayIndex++;
                    oldArrayIndex++;
                }
            }
        }

        private bool SimulateMixture(
            MixtureComponent[] components,
            ref SimulationResult[]? scan,
            ref double minMass,
            ref double maxMass,
            Distribution distribution,
            ProfileBuilder builder,
            bool makeResults)
        {
            // Mixture mode, this mode:
            // Charge distribution
            // Combining charge states on a percentage basis of each mixture
            // Charge multipliers (electron shells that are empty)
            // Any mixture specification, like a 3000+4000 Da protein

            // Passes out the total ions in each loop so the distributionData can be copied sequentially.
            long totalIons = 0;
            SimulationResult[]? oldData = null;

            // For each defined formula function, do charge distributions and mixtures and add them...

            foreach (MixtureComponent mixtureComponent in components)
            {
                // A non-positive multiplier aborts the whole mixture and returns false, even
                // though earlier components are already computed.
                if (mixtureComponent.Multiplier <= 0)
                {
                    return false;
                }

                SimulationResult[]? oldArray = SimulatePatternWithChargeDistribution(mixtureComponent.Formula, distribution, out var newIons, makeResults, out _, false);

                totalIons += newIons;
                // Each component means a new array for every point so far, with the new points
                // first and earlier components after.
                SimulationResult[] newData = new SimulationResult[totalIons];
                ScaleAndAppendMixtureComponent(totalIons, oldData, mixtureComponent.Multiplier, newIons, oldArray, newData);
                oldData = newData;
            }

            // So we can check if the sweeping was successful or not.
            if (totalIons != 0)
            {
                CreateScan(ref scan, ref minMass, ref maxMass, builder, ref totalIons, ref oldData);
            }
            return true;
        }

        /// <summary>
        /// Simulation pipeline for simulating a single molecule
        /// </summary>
        /// <param name="workingIon">formula to compute</param>
        /// <param name="distribution">the distribution</param>
        /// <param name="builder">the profile builder</param>
        /// <param name="totalIons">total ions in output</param>
        /// <param name="minMass">the minimum mass</param>
        /// <param name="maxMass">the maximum mass</param>
        /// <returns>A fully simulated molecule as selected with parameters to simulation class</returns>
        private SimulationResult[] SimulatePatternPipelined(string workingIon, Distribution distribution, ProfileBuilder builder,
            out long totalIons, ref double minMass, ref double maxMass)
        {
            AminoAcidParser aminoAcidParser = null;
            FormulaParser formulaParser = new FormulaParser(AbundanceData);
            totalIons = 0;
            // ChargeData gets ChargeWidth here, but only InitialElectrons is used; the pipelined
            // path simulates a single charge state.
            ChargeData chargeData = new ChargeData(Charge, ChargeWidth);
            int electrons = chargeData.InitialElectrons;
            AdductData adductData = new AdductData(AdductConcentration == Concentration.One, AdductConcentration == Concentration.Hundred, electrons);
            int adductLimit = adductData.AdductLimit;
            ElementList parsedElements = ParseElements(workingIon, adductLimit, formulaParser, electrons, ref aminoAcidParser);
            if (parsedElements == null)
            {
                return null;
            }

            ElementList.CalculateStatsFast(parsedElements, Charge, out _averageIsotopeMass, out _largestIsotopeMass);

            // Build the profile, centroids, etc.
            builder.CentroidResults = Style != OutputStyle.Profile;

            builder.ExponentialScan = ExponentialScan;

            SimulationResult[] results;
            long ionCount;
            if (Style == OutputStyle.Pattern)
            {
                // Get the bins from the work...
                BinToDistibution converter = new BinToDistibution(builder);
                IDistributionPublisher publisher = PipelinerFactory.Create(converter, electrons);
                distribution.ComputeDistribution(parsedElements, publisher);
                results = converter.OutputData();

                // All of the data is valid, not checking for zero abundance.
                ionCount = results.Length;
            }
            else
            {
                // Build the profile, centroids, etc.
                IDistributionPublisher r = PipelinerFactory.Create(builder, 0 /*signal not to apply charges*/);
                distribution.ComputeDistribution(parsedElements, r);
                results = builder.OutputData();
                ionCount = builder.MassesAboveLimit();

                // Mass Correction for Electrons
                // 0.0005484 is the mass of one electron.
                totalIons = 0;
                if (electrons != 0)
                {
                    int abslt = Math.Abs(electrons);
                    double multiplierMassB = electrons * 0.0005484;
                    if (abslt == 1)
                    {
                        for (int looperX = 0; looperX < ionCount; looperX++)
                        {
                            results[looperX].Mass = results[looperX].Mass - multiplierMassB;
                        }
                    }
                    else
                    {
                        for (int looperX = 0; looperX < ionCount; looperX++)
                        {
                            results[looperX].Mass = (results[looperX].Mass - multiplierMassB) / abslt;
                        }
                    }
                }
            }

            // Remove the zeros.
            if (results != null)
            {
                SimulationResult[] newData = RemoveZeros(out totalIons, results, ionCount);
                results = CreateMassWindow(ref minMass, ref maxMass, totalIons, newData);
            }

            return results;
        }

        private SimulationResult[]? SimulatePatternWithChargeDistribution(string workingIon, Distribution distribution,
                    out long totalIons, bool makeResults, out string? parsedElements, bool parsedElementsRequired)
        {
            parsedElements = string.Empty;
            AminoAcidParser aminoAcidParser = null;
            FormulaParser formulaParser = new FormulaParser(AbundanceData);

            SimulationResult[]? combinedData = null;
            totalIons = 0;
            ChargeData chargeData = new ChargeData(Charge, ChargeWidth);
            // Loop through each charge in the charge distribution
            int electrons = chargeData.InitialElectrons;
            // Each pass moves the electron count by ElectronDirection, so the charge states
            // covered run from InitialElectrons over ChargeDistribution steps.
            for (int distributionIndex = 0; distributionIndex < chargeData.ChargeDistribution; distributionIndex++)
            {
                double chargeDist = GaussianTable.GetChargeDistScale(electrons, Charge, ChargeWidth);

                // The default is non-adducting
                double adductConcentrationMultiplier = 1;

                AdductData adductData = new AdductData(AdductConcentration == Concentration.One, AdductConcentration == Concentration.Hundred, electrons);

                // Every adduct count from AdductLimit up to MaxAdductLimit, inclusive, is parsed
                // and simulated as a separate pattern.
                for (int looperA = adductData.AdductLimit; looperA <= adductData.MaxAdductLimit; looperA++)
                {
                    // Overrides
                    if (AdductConcentration == Concentration.High)
                    {
                        // Scale the probabilities to Sum[((MaxAdductLimit - looperA + 1) * (MaxAdductLimit - looperA + 1)) / sum, high to low] = 1
                        int invertedCounter = adductData.MaxAdductLimit - looperA + 1;
                        // Worked example: with MaxAdductLimit = 2 and looperA running 0, 1, 2, the
                        // multipliers are 1/9, 1/4 and 1, which weights the highest adduct count
                        // most.
                        adductConcentrationMultiplier = 1.0 / ((double)invertedCounter * invertedCounter);
                    }
                    else if (AdductConcentration == Concentration.Low)
                    {
                        // Scale the probabilities to Sum[((looperA) * (looperA)) / sum, low to high] = 1
                        adductConcentrationMultiplier = 1.0 / ((double)(looperA + 1) * (looperA + 1));
                    }

                    ElementList elements = ParseElements(workingIon, looperA, formulaParser, electrons, ref aminoAcidParser);

                    // A parse failure returns null, which also discards every charge state already
                    // combined.
                    if (elements == null)
                    {
                        //Force an abort
                        return null;
                    }

                    // Compute the items needed and not worry about the ones that aren't needed.
                    double averageIsotopeMass;
                    double largestIsotopeMass;
                    if (parsedElementsRequired)
                    {
                        parsedElements = ElementList.CalculateStats(elements, Charge, out averageIsotopeMass, out largestIsotopeMass);
                    }
                    else
                    {
                        ElementList.CalculateStatsFast(elements, Charge, out averageIsotopeMass, out largestIsotopeMass);
                    }

                    // The stats add up over every charge and adduct pass, so with more than one
                    // pass these values are sums rather than single-ion figures.
                    _averageIsotopeMass += averageIsotopeMass;
                    _largestIsotopeMass += largestIsotopeMass;

                    if (makeResults)
                    {
                        // This one is faster than adding the if for empty or not
                        bool spitBackIsotopicDetails = (Style == OutputStyle.Pattern) && IncludeIsotopeDescriptionsWithPattern;

                        DistributionResult result = distribution.ComputeDistribution(elements, spitBackIsotopicDetails);

                        SimulationResult[] distributionData = result.Scan;
                        if (distributionData != null)
                        {
                            // convert through electron multipliers to get charge series and combine them
                            SimulationResult[] data;
                            // For one charge state, the charge state and other state are the same length and are pointing to the same memory address
                            if (totalIons == 0)
                            {
                                totalIons = result.NumberOfIonsCalculated;
                                data = distributionData;
                            }
                            else
                            {
                                totalIons += result.NumberOfIonsCalculated;
                                data = new SimulationResult[totalIons];
                            }

                            // Copy the old data and mark the position where we need to stop copying
                            int combinedDataIndex = 0;

                            // Both the charge-distribution weight and the adduct weight are
                            // applied as a single factor on abundance.
                            double abundanceMultiplier = chargeDist * adductConcentrationMultiplier;

                            int count;
                            if (spitBackIsotopicDetails)
                            {
                                // Adjust m/z for electrons.
                                count = 0;
                                // Each point is scaled, shifted by the electron mass and divided
                                // by the charge in place on distributionData, so the source array
                                // no longer holds neutral masses afterwards.
                                while (count < result.NumberOfIonsCalculated)
                                {
                                    data[combinedDataIndex].Abundance = distributionData[combinedDataIndex].Abundance * abundanceMultiplier;
                                    // Account for the extra electrons
                                    // 0.0005484 is the mass of one electron.
                                    if (electrons != 0)
                                    {
                                        // Worked example: with electrons = 2 and a mass of 1000.0,
                                        // the result is (1000.0 - 0.0010968) / 2 = 499.9994516.
                                        distributionData[combinedDataIndex].Mass -= electrons * 0.0005484;
                                        distributionData[combinedDataIndex].Mass /= Math.Abs(electrons);
                                    }

                                    data[combinedDataIndex].Mass = distributionData[combinedDataIndex].Mass;
                                    data[combinedDataIndex].InternalIsotopes = distributionData[combinedDataIndex].InternalIsotopes;
                                    data[combinedDataIndex].Charge = (short)electrons;
                                    count++;
                                    combinedDataIndex++;
                                }
                            }
                            else
                            {
                                count = ApplyCharges(electrons, result, distributionData, data, ref combinedDataIndex, abundanceMultiplier);
                            }

                            int oldArrayIndex = 0;

                            if (combinedData != null)
                            {
                                // Points from earlier charge or adduct passes are appended after
                                // the new ones, so the combined array is never in mass order until
                                // it is sorted later.
                                while (count < totalIons)
                                {
                                    data[combinedDataIndex] = combinedData[oldArrayIndex];
                                    count++;
                                    combinedDataIndex++;
                                    oldArrayIndex++;
                                }
                            }

                            combinedData = data;
                        }
                    }
                    // End of adduct limit
                }

                // Next charge distribution
                electrons += chargeData.ElectronDirection;
            }

            return combinedData;
        }

        private SimulationResult[]? SimulatePipelined(string formula, ProfileBuilder builder, Distribution distribution, ref double minMass, ref double maxMass)
        {
            builder.ValleyDefinition = ValleyDefinition;
            builder.PeakWidth = PeakWidth; //FWTM for peak detection and centroiding = lowest peak width
            builder.SamplesPerSimulatedPeak =
                SamplesPerPeak; // gaussian simulation sample rate to reduce super sampling by removing extra data after computation.
            builder.Algorithm(CentroidAlgorithm, MergeWidth);
            builder.ResolvingPower = ResolvingPower;
            builder.SimulatedPeakShape = PeakShape;
            return SimulatePatternPipelined(formula, distribution, builder, out _, ref minMass, ref maxMass);
        }

        private class BinToDistibution : IPatternBinner
        {
            private const int BUFFER_ADVANCE = 50;

            private readonly ProfileBuilder _builder;
            private PatternBinner _bins;

            public BinToDistibution(ProfileBuilder builder)
            {
                _builder = builder;
            }

            public PatternBinner CreateBins(double minMass, double maxMass)
            {
                return _builder.CreateBins(minMass, maxMass);
            }

            public void EndBinning(PatternBinner patternBinner)
            {
                _bins = patternBinner;
            }

            /// <summary>
            /// Get the binner contents as a series of mass and abundance pairs sequentially.
            /// </summary>
            /// <returns>The array of points for the ion</returns>
            internal SimulationResult[] OutputData()
            {
                if (_bins == null)
                {
                    return Array.Empty<SimulationResult>();
                }

                // The array is sized by BinsFilled, on the assumption that it equals the number of
                // nonzero intensities written below.
                SimulationResult[] data = new SimulationResult[_bins.BinsFilled];
                int dataLoc = 0;
                FlaggedDataBuffer fdb = _bins.Bins;
                ProfileBuffer buffer = fdb.Buffer;
                double[] massArray = buffer.MassArray; // outside of loop for speed
                double[] intensityArray = buffer.IntensityArray; // outside of loop for speed
                long length = fdb.Length;
                int chunkX = 0;
                int chunkAdvance = 0;
                while (chunkX < length)
                {
                    // BufferGroup flags each block of BUFFER_ADVANCE bins that was written, so
                    // untouched blocks are skipped entirely.
                    if (fdb.BufferGroup[chunkAdvance])
                    {
                        // The last block may be partial, so its end is clamped to the buffer
                        // length.
                        int chunkBoundary = Math.Min((int)length, chunkX + BUFFER_ADVANCE);
                        for (int chunkLopper = chunkX; chunkLopper < chunkBoundary; chunkLopper++)
                        {
                            // Clone the code in ProfileBuilder.OutputData() for use with a distribution output rather than multiple scans in mass ratio.
                            double currentIntensity = intensityArray[chunkLopper];

                            // Points were hit only output them, simple data does not want to waste time/space on zeros.
                            if (currentIntensity == 0.0)
                            {
                                continue;
                            }

                            // output point
                            data[dataLoc].Mass = massArray[chunkLopper];
                            data[dataLoc++].Abundance = currentIntensity;
                        }
                    }

                    chunkX += BUFFER_ADVANCE;
                    chunkAdvance++;
                }

                return data;
            }
        }
    }
}
