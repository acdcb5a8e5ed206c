/*
 * Converts a profile m/z spectrum into deconvolved neutral masses by driving an external
 * peak-processing wrapper, then turns its output into scored component results and a synthetic
 * mass spectrum. Callers first pass a method object to SetReSpectParameters, set ProfileSpectrum
 * and HaveInputProfileSpectrum, and then call RunReSpect. RunReSpect runs baseline correction,
 * peak modelling, deconvolution, peak selection and charge-state deconvolution in that order. Each
 * zero-charge mass and its contributing charge states become a group; groups are filtered by
 * relative abundance, scored and sorted by mass, and rendered as Gaussian-broadened bins. Failures
 * record ErrorCode and ErrorString, and then either return early or throw.
 */
namespace ThermoFisher.ProteinDeconvolution.Access
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PPL_Interface;
    using ThermoFisher.CommonCore.Basics;
    using ThermoFisher.ProteinDeconvolution.DataStructure;
    using ThermoFisher.ProteinDeconvolution.RespectWrappers;

    
    /// <summary>
    /// ReSpect library wrapper
    /// Notes: Exceptions are thrown by this class and by the underlying ReSpect classes.
    ///        Catch all exceptions thrown when calling this surface.
    /// </summary>
    public class ApplyReSpect
    {
        /// <summary>
        /// When true, GenerateComponentList uses each component's DeltaMonoisotopicMass as the
        /// Gaussian width. When false, the width comes from the peak-model widths and the charge
        /// range.
        /// </summary>
        private bool _doUseMzError = true;
        /// <summary>
        /// When true, CalculateScoreReSpect ignores charge states at or below
        /// _intensityThresholdScale times the strongest charge-state intensity of all components.
        /// When false, that cutoff is zero.
        /// </summary>
        private bool _doUseIntensityThreshold = true;
        /// <summary>
        /// Enables the 900-point penalty on components that look like integer-fraction harmonics of
        /// a heavier component.
        /// </summary>
        private bool _doHarmonicDetection = true;
        /// <summary>
        /// Enables the penalty on components that share peaks with stronger, better-scoring
        /// neighbours.
        /// </summary>
        private bool _doCreeperDetection = true;

        /// <summary>
        /// Fraction of the strongest charge-state intensity used as the scoring cutoff. For
        /// example, 0.01 × 50000 gives 500.
        /// </summary>
        private double _intensityThresholdScale = 0.01;
        /// <summary>
        /// Bin width in Da of the deconvoluted spectrum grid. It is also reused as the allowed
        /// distance of a mass ratio from an integer in the harmonic tests.
        /// </summary>
        private const double MassBin = 0.1;
        /// <summary>
        /// Multiplier on an absolute MassTolerance when grouping m/z peaks in GetAdjacencyInfo and
        /// when matching harmonic m/z values in GetParentHarmonic.
        /// </summary>
        private double _dScaleSigmaMZ = 3;
        /// <summary>
        /// Multiplier on a ppm MassTolerance when grouping m/z peaks in GetAdjacencyInfo.
        /// </summary>
        private double _dScaleSigmaPPM = 1;
        /// <summary>
        /// CalculateScoreReSpect raises any profile correction below this value up to it before
        /// using the correction.
        /// </summary>
        private double _intensityCorrectionLimit = -5000; // limit on point intensity correction score
        private double _parentHarmonicScoreFraction = 0.5; // harmonic score must exceed this fraction of parent score

        /// <summary>
        /// The Gaussian for each component is spread over NSigmas widths, and harmonic m/z pairs
        /// must agree within NSigmas times the m/z sigma.
        /// </summary>
        private const int NSigmas = 3;

        /// <summary>
        /// Rules out a parent when both raw likelihoods are negative and the parent's raw
        /// likelihood is below this multiple of the harmonic's raw likelihood.
        /// </summary>
        private double _parentRawScoreFactor = 10; // cap raw parent score as fraction of harmonic score

        /// <summary>
        /// A parent whose clamped profile correction falls below this value is not used to penalize
        /// the lighter component.
        /// </summary>
        private double _intensityCorrectionPolymerThreshold = -500; // threshold on point score for keeping poor quality harmonics

        /// <summary>
        /// When true, each point's mass error is its reported m/z error times its charge. When
        /// false, the error is 20 times MassTolerance.
        /// </summary>
        private bool _useReSpectMzError = true;
        /// <summary>
        /// When true, each point's error is raised to at least the distance between the reported
        /// mass and the intensity-weighted neutral mass rebuilt from m/z.
        /// </summary>
        private bool _useObservedMzError = true;
        /// <summary>
        /// Selects massUsed in the residual term of the score. Any value other than 0 or 1 behaves
        /// like 2.
        /// </summary>
        private int _iAverageMassMode = 2;// 0 is original mass;1 is average peak position,2 is intensity weighted average

        /// <summary>
        /// Multiplier on the profile correction that is added to each valid score. A value of zero
        /// or below leaves scores unchanged.
        /// </summary>
        private double _intensityCorrectionScale = 1.0;
        /// <summary>
        /// When shared peaks are found, charge states weaker than this fraction of their own
        /// component's strongest charge state are not counted.
        /// </summary>
        private double _ignoreSmallPeaksFraction = 0.1;
        /// <summary>
        /// A neighbour is ignored when it has fewer than this fraction of the component's charge
        /// states. For example, 10 states ignore neighbours with fewer than 5.
        /// </summary>
        private double _ignoreShorterChainFraction = 0.5;
        /// <summary>
        /// A neighbour is ignored when its SumIntensity is below this fraction of the component's
        /// own SumIntensity.
        /// </summary>
        private double _ignoreTinyNeighborFraction = 0.5;
        /// <summary>
        /// A neighbour is skipped only when it lies within both 200 Da and 250 ppm of the
        /// component. At 20000 Da, 250 ppm is 5 Da, so only neighbours within 5 Da are skipped.
        /// </summary>
        private double _nearbyNeighborPpm = 250;
        private double _nearbyNeighborDelta = 200;
        /// <summary>
        /// A neighbour is "big" when its SumIntensity exceeds 1.0 times the component's own and its
        /// score exceeds 2.0 times the component's own.
        /// </summary>
        private double _bigRitzyScoreFraction = 2.0;
        private double _bigRitzyNeighborFraction = 1.0;
        /// <summary>
        /// A neighbour is "little" when its SumIntensity exceeds 0.5 times the component's own and
        /// its score exceeds 2.0 times the component's own.
        /// </summary>
        private double _littleRitzyScoreFraction = 2.0;
        private double _littleRitzyNeighborFraction = 0.5;
        /// <summary>
        /// First penalty rule: at least 1 big neighbour, at least 2 little neighbours, and a
        /// profile correction below -100.
        /// </summary>
        private int _nBigRitzyNeighbors = 1;
        private int _nLittleRitzyNeighbors = 2;
        private double _dBadProfile = -100;

        /// <summary>
        /// Second penalty rule: at least 2 big or at least 3 little neighbours, with any profile
        /// correction below 9e+99.
        /// </summary>
        private int _nBigRitzyNeighbors2 = 2;
        private int _nLittleRitzyNeighbors2 = 3;
        private double _dBadProfile2 = 9e+99;

        private const double MDeuterium = 2.0135532; // mass of deuterium

        /// <summary>
        /// When true, abundance, the intensity threshold and the spectrum use the deconvolved
        /// mass's own intensity. When false, they use the sum of its charge-state intensities.
        /// </summary>
        public bool DoUseComponentIntensity { get; set; }
        /// <summary>
        /// Set to true only by SetReSpectParameters after all its range checks pass. RunReSpect
        /// refuses to run without it.
        /// </summary>
        public bool HaveDeconvolutionParameters { get; private set; }
        /// <summary>
        /// The caller sets this together with ProfileSpectrum. RunReSpect refuses to run while it
        /// is false.
        /// </summary>
        public bool HaveInputProfileSpectrum { get; internal set; }

        /// <summary>
        /// Cleared only after a fully successful RunReSpect.
        /// </summary>
        internal bool HaveUnprocessedInputSpectrum { get; set; }
        internal bool HaveDeconvolutionResults { get; private set; }
        internal Spectrum ProfileSpectrum { get; set; }
        /// <summary>
        /// Holds the caller's object by reference. It is read again after the run for the peak
        /// model type and class, the abundance threshold and the adduct output flag.
        /// GenerateComponentList writes QualityScoreThreshold back into it.
        /// </summary>
        internal MethodReSpect MethodReSpect { get; private set; }

        /// <summary>
        /// Used as the prefix of each ComponentID, for example "run_0" and "run_1". StartRT and
        /// StopRT are copied onto every component.
        /// </summary>
        internal string RunIDString { get; set; }
        internal double StartRT { get; set; }
        internal double StopRT { get; set; }

        /// <summary>
        /// Built anew from ProfileSpectrum on every RunReSpect. The result-building methods read
        /// masses and contributing peaks from it afterwards.
        /// </summary>
        internal RespectWrapper _respectWrapper;
        internal int NReSpectMassCount { get { return _nReSpectMassCount; } }
        /// <summary>
        /// Holds the components kept by the last GenerateComponentList call. They are scored and
        /// sorted by ascending mass, with IDs assigned in that order.
        /// </summary>
        internal CollectionGroupResultData<ItemResultDataReSpect> ResultCollectionReSpect { get; private set; }
        /// <summary>
        /// Holds 1 for parameter problems, 2 for a missing or too-short spectrum, and 3 for
        /// deconvolution failures or any exception caught in RunReSpect.
        /// </summary>
        internal int ErrorCode { get; set; }
        internal string ErrorString { get; set; }
        internal Spectrum DeconvolutedSpectrum { get; set; }

        /// <summary>
        /// Holds every deconvolved mass inside the output mass range, before abundance or score
        /// filtering. GenerateComponentList can therefore rebuild the component list from it with a
        /// different score threshold.
        /// </summary>
        private CollectionGroupResultData<ItemResultDataReSpect> _tempCollectionReSpect;
        /// <summary>
        /// The smallest and largest deconvolved masses, padded by 100 Da. The lower bound is
        /// floored at 0. Together they define the 0.1 Da bin grid of the deconvoluted spectrum.
        /// </summary>
        private double _dMinMass;
        private double _dMaxMass;
        /// <summary>
        /// Absolute intensity below which components are dropped. It is derived from
        /// RelativeAbundanceThreshold as a percentage of _dMaxIntensity.
        /// </summary>
        private double _dIntensityThreshold;
        /// <summary>
        /// Largest component intensity inside the output mass range. It uses the same intensity
        /// basis as DoUseComponentIntensity selects.
        /// </summary>
        private double _dMaxIntensity;
        /// <summary>
        /// Sum of the RelativeAbundance percentages of the kept components. It is used to turn each
        /// percentage into a FractionalAbundance.
        /// </summary>
        private double _totalIntensity;
        private RespectAttribute _respectAttribute;
        /// <summary>
        /// When positive, that many charge states with the largest mass deviation are left out of
        /// the likelihood sum.
        /// </summary>
        private int _nIgnoreBiggestShifts;
        /// <summary>
        /// When true and the valid scores are not all equal, every score is mapped onto a 0-100
        /// logistic curve at the end of scoring.
        /// </summary>
        private bool _doSigmoidRescaling;
        private int _nReSpectMassCount;


        /// <summary>
        /// ReSpect constructor
        /// </summary>
        public ApplyReSpect()
        {
            // Starts with the deconvolved mass's own intensity as the basis for abundance and
            // thresholds.
            this.DoUseComponentIntensity = true;

            this.HaveDeconvolutionParameters = false;
            this.MethodReSpect = null;
            this._respectAttribute = null;
            this._respectWrapper = null;
            
            this.HaveInputProfileSpectrum = false;
            this.HaveUnprocessedInputSpectrum = false;
            this.ProfileSpectrum = null;

            this.RunIDString = "";
            this.StartRT = 0;
            this.StopRT = 0;

            this.ErrorCode = 0;
            this.ErrorString = "";
            
            this.HaveDeconvolutionResults = false;
            // Starts as an empty Spectrum rather than null.
            this.DeconvolutedSpectrum = new Spectrum();
            this._nReSpectMassCount = 0;
            this.ResultCollectionReSpect = null;
        }

        #region External surface

        #region Prepare for deconvolution

        /// <summary>
        /// Reset ReSpect components, forget all previously entered parameters and reset all output.
        /// </summary>
        public void ResetReSpect()
        {
            // Clears parameters, input and all output, including the wrapper.
            // DoUseComponentIntensity keeps its current value.
            this.HaveDeconvolutionParameters = false;
            this.MethodReSpect = null;
            this._respectAttribute = null;
            this._respectWrapper = null;
            
            this.HaveInputProfileSpectrum = false;
            this.HaveUnprocessedInputSpectrum = false;
            this.ProfileSpectrum = null;
            
            this.RunIDString = "";
            this.StartRT = 0;
            this.StopRT = 0;

            this.ErrorCode = 0;
            this.ErrorString = "";
            
            this.HaveDeconvolutionResults = false;
            this.DeconvolutedSpectrum = new Spectrum();
            this._nReSpectMassCount = 0;
            this.ResultCollectionReSpect = null;
        }

        /// <summary>
        /// Forget the previously entered deconvolution parameters.
        /// </summary>
        /// <returns>True if parameters had been set; false otherwise</returns>
        internal bool ResetParameters()
        {
            // Captures the flag before it is cleared, so the caller learns whether any parameters
            // were discarded. The wrapper is dropped as well because it is rebuilt on each run.
            bool returnValue = this.HaveDeconvolutionParameters;

            this.MethodReSpect = null;
            this._respectWrapper = null;
            this._respectAttribute = null;

            this.HaveDeconvolutionParameters = false;

            return returnValue;
        }

        /// <summary>
        /// Flush ReSpect output except don't reattribute referenced input data such as the spectrum and settings.
        /// </summary>
        /// <returns>Tru if ReSpect had run; false otherwise</returns>
        internal bool ResetResults()
        {
            // Leaves ProfileSpectrum, MethodReSpect, the attribute and the wrapper in place, so a
            // new run can reuse the same inputs.
            bool returnValue = this.HaveDeconvolutionResults;

            this.ErrorCode = 0;
            this.ErrorString = "";

            this.DeconvolutedSpectrum = new Spectrum();
            this._nReSpectMassCount = 0;
            this.ResultCollectionReSpect = null;

            this.HaveDeconvolutionResults = false;

            return returnValue;
        }

        /// <summary>
        /// Prepare ReSpect algorithm with all required parameters for deconvolution.
        /// </summary>
        /// <param name="methodReSpectIn">MethodReSpectData object including all necessary processing variables</param>
        /// <returns>True for success; false for error</returns>
        /// <exception cref="Exception">One or more ReSpect parameters were out of range.</exception>
        internal bool SetReSpectParameters(MethodReSpect methodReSpectIn)
        {
            // Stored by reference and read again later in the run, so the caller's later edits to
            // this object affect the run.
            this.MethodReSpect = methodReSpectIn;

            // Copies the method settings into the attribute object passed to the wrapper.
            // NoiseRejection becomes ConfidencePercent.
            _respectAttribute = new RespectAttribute
            {
                BaselineFit = this.MethodReSpect.BaselineFit,
                ConfidencePercent = this.MethodReSpect.NoiseRejection,
                DoNoiseCompensation = this.MethodReSpect.NoiseCompensation,
                FeatureWidth = this.MethodReSpect.FeatureWidth,

                HighMassOut = this.MethodReSpect.OutputMassHigh,
                HighMZ = this.MethodReSpect.InputMzHigh,

                Iterations = this.MethodReSpect.NumberOfIterations,

                LowMassOut = this.MethodReSpect.OutputMassLow,
                LowMZ = this.MethodReSpect.InputMzLow,

                MassTolerance = this.MethodReSpect.MassTolerance,
                IsPpmTolerance = this.MethodReSpect.IsPpmTolerance,
                MaxZ = this.MethodReSpect.ChargeHigh,
                MinZ = this.MethodReSpect.ChargeLow,

                NACHigh = this.MethodReSpect.HighNumberAdjacentCharges,
                NACLow = this.MethodReSpect.LowNumberAdjacentCharges,

                PeakSignificance = this.MethodReSpect.MinPeakSignificance,
                PeakWidth = this.MethodReSpect.PeakWidth,
                ResolutionAt400 = this.MethodReSpect.ResolutionAt400,

                TargetMass = this.MethodReSpect.TargetPeakMass,
                TargetMZ = this.MethodReSpect.TargetPeakMz,

                TargetPeakShapeL = this.MethodReSpect.TargetPeakShapeL,
                TargetPeakShapeR = this.MethodReSpect.TargetPeakShapeR,
                TargetPeakWidthL = this.MethodReSpect.TargetPeakWidthMzL,
                TargetPeakWidthR = this.MethodReSpect.TargetPeakWidthMzR,

                NPeakModels = this.MethodReSpect.NumberOfPeakModels,
                DoGeneratePeakModel = this.MethodReSpect.DoGeneratePeakModel,
                UseRelativeIntensities = this.MethodReSpect.UseRelativeIntensities,
            };

            // Limit m/z range and build matching m/z-specific peak parameters:
            // Higher raw ReSpect m/z limits yield exceptions so set to absolute allowable range:
            _respectAttribute.LowMZ = Math.Max(0, Math.Min(100000.0, _respectAttribute.LowMZ));
            // Both m/z limits are clamped to the range 0 to 100000 before the order check. For
            // example, 150000 becomes 100000 and -5 becomes 0.
            _respectAttribute.HighMZ = Math.Max(0, Math.Min(100000.0, _respectAttribute.HighMZ));
            // These checks run after MethodReSpect and the attribute have already been replaced.
            // Each check records code 1 and a message, then throws.
            if (_respectAttribute.LowMassOut > _respectAttribute.HighMassOut)
            {
                this.ErrorCode = 1;
                this.ErrorString = "ReSpect start and end mass out of order.";
                throw new Exception("ReSpect start and end mass out of order.");
            }
            if (_respectAttribute.LowMZ > _respectAttribute.HighMZ)
            {
                this.ErrorCode = 1;
                this.ErrorString = "ReSpect start and end m/z out of order.";
                throw new Exception("ReSpect start and end m/z out of order.");
            }
            if (_respectAttribute.MinZ > _respectAttribute.MaxZ)
            {
                this.ErrorCode = 1;
                this.ErrorString = "ReSpect start and end charge out of order.";
                throw new Exception("ReSpect start and end charge out of order.");
            }
            // A resolution of zero or below falls back to 15000. CalculateHalfWidth uses this
            // value when generated peak widths are used.
            if (_respectAttribute.ResolutionAt400 <= 0)
            {
                _respectAttribute.ResolutionAt400 = 15000.0;
            }

            // Chooses the charge-carrier mass. The comparison is case-sensitive, and any other
            // value, including null, falls back to hydrogen. "Custom" takes the method's
            // AdductMass as given.
            switch (this.MethodReSpect.ChargeCarrier)
            {
                case "H":
                    _respectAttribute.Madduct = Formula.AdductMass(Formula.AdductElement.H);
                    break;
                case "D":
                    _respectAttribute.Madduct = MDeuterium;
                    break;
                case "Na":
                    _respectAttribute.Madduct = Formula.AdductMass(Formula.AdductElement.Na);
                    break;
                case "Custom":
                    _respectAttribute.Madduct = this.MethodReSpect.AdductMass;
                    break;
                default:
                    _respectAttribute.Madduct = Formula.AdductMass(Formula.AdductElement.H);
                    break;
            }

            if (this.MethodReSpect.NegativeCharge)
            {
                // In negative mode the adduct is made negative whatever its entered sign. For
                // example, Custom 22.99 or -22.99 both become -22.99.
                _respectAttribute.Madduct = -Math.Abs(_respectAttribute.Madduct);
            }

            // Reached only when every check has passed, so the flag means the attribute is
            // complete.
            this.HaveDeconvolutionParameters = true;

            return this.HaveDeconvolutionParameters;
        }
        
        #endregion

        #region Run Deconvolution / Harvest Output
        
        /// <summary>
        /// After all the ReSpect parameters have been set and a profile spectrum has been entered, 
        /// this method completes the charge assignment and outputs valid values to all result properties.
        /// </summary>
        /// <exception cref="Exception">No control parameters were supplied for ReSpect.</exception>
        /// <exception cref="Exception">No profile spectrum was supplied for ReSpect.</exception>
        /// <exception cref="Exception">ReSpect failed to complete with exception message.</exception>
        internal void RunReSpect()
        {
            // Every exception in this block, including the ones thrown for missing inputs, is
            // caught below. There ErrorCode becomes 3 and the exception is rethrown with a
            // prefixed message.
            try
            {
                if (!this.HaveDeconvolutionParameters)
                {
                    this.ErrorCode = 1;
                    this.ErrorString = "No control parameters were supplied for ReSpect.";
                    throw new Exception("No control parameters were supplied for ReSpect.");
                }

                if (!this.HaveInputProfileSpectrum)
                {
                    this.ErrorCode = 2;
                    this.ErrorString = "Missing data: No profile spectrum was supplied for ReSpect.";
                    throw new Exception("No profile spectrum was supplied for ReSpect.");
                }

                // The wrapper is replaced before the size check, so even a too-short spectrum
                // discards the previous wrapper.
                _respectWrapper = new RespectWrapper(this.ProfileSpectrum.Position, this.ProfileSpectrum.Intensity);

                // With fewer than two points the method records code 2 and returns without
                // throwing. The earlier results and HaveDeconvolutionResults are left as they
                // were.
                if (this.ProfileSpectrum.Position.Count <= 1)
                {
                    // nothing can be done here...
                    this.ErrorCode = 2;
                    this.ErrorString = "ReSpect can't be run because input spectrum was empty.";
                    return;
                }

                // Baseline correction must come first, because the later wrapper steps work on its
                // output. Each wrapper step that fails records code 3 and returns without
                // throwing.
                PPL_Interface.PPL_Result tResultReSpect = _respectWrapper.BaselineCorrect(_respectAttribute.PeakWidth,
                                                                                      _respectAttribute.FeatureWidth,
                                                                                      _respectAttribute.BaselineFit);
                if (tResultReSpect != PPL_Interface.PPL_Result.PPL_NO_ERROR)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't perform baseline correction.";
                    return;
                }

                // Builds one model per m/z window from the profile spectrum. This also rewrites
                // NPeakModels and the target peak widths in the attribute.
                List<PPL_Interface.PPL_PEAK_PARMS> tPeakModels = GeneratePeakModelsReSpect();

                tResultReSpect = _respectWrapper.SupplyModels(tPeakModels);
                if (tResultReSpect != PPL_Interface.PPL_Result.PPL_NO_ERROR)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't supply peak model(s).";
                    return;
                }

                int resultCode;

                // Runs the iterative deconvolution with the configured iteration count. resultCode
                // reports how many peaks were found.
                tResultReSpect = _respectWrapper.Deconvolve(_respectAttribute.Iterations, false, out resultCode, 0, 0);
                if (tResultReSpect != PPL_Interface.PPL_Result.PPL_NO_ERROR)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't deconvolve peak models.";
                    return;
                }

                // A non-positive result count is treated as "no peaks", even though the call
                // itself succeeded.
                if (resultCode <= 0)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't find any peaks.";
                    return;
                }

                List<PPL_Interface.PPL_PEAK_ITEM> tPeakItems;
                // Copies the positions and intensities of the deconvolved peaks into local arrays.
                tResultReSpect = _respectWrapper.Get_Peaks(out tPeakItems);
                int tPeakCount_ = tPeakItems.Count;
                double[] tTargetMasses = new double[tPeakCount_];
                double[] tPeakIntensity = new double[tPeakCount_];

                for (int jj = 0; jj < tPeakCount_; jj++)
                {
                    tTargetMasses[jj] = tPeakItems[jj].Position;
                    tPeakIntensity[jj] = tPeakItems[jj].Intensity;
                }

                if (tResultReSpect != PPL_Interface.PPL_Result.PPL_NO_ERROR)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't get list of target peaks.";
                    return;
                }

                // Filter target peaks based on confidence:
                int selectedPeakCount;
                // Replaces tPeakItems with the peaks that pass the confidence and significance
                // limits. The first selectedPeakCount entries are copied out.
                tResultReSpect = _respectWrapper.SelectPeaks(out tPeakItems, out selectedPeakCount,
                                                             _respectAttribute.ConfidenceLevel, _respectAttribute.UseRelativeIntensities,
                                                             _respectAttribute.PeakSignificance, 0.0f);
                int selectedCount_ = selectedPeakCount;
                double[] selectedTargetMasses = new double[selectedCount_];
                double[] selectedPeakIntensity = new double[selectedCount_];

                for (int jj = 0; jj < selectedCount_; jj++)
                {
                    selectedTargetMasses[jj] = tPeakItems[jj].Position;
                    selectedPeakIntensity[jj] = tPeakItems[jj].Intensity;
                }

                if (tResultReSpect != PPL_Interface.PPL_Result.PPL_NO_ERROR)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't filter list of target peaks.";
                    return;
                }

                // Packs the charge-state deconvolution limits. Doubles are narrowed to float, so
                // the m/z and mass limits lose precision beyond about seven significant digits.
                ELECTROPARAS delectroparas = new ELECTROPARAS
                {
                    dLo = (float)_respectAttribute.LowMZ,
                    dHi = (float)_respectAttribute.HighMZ,
                    Mi = (float)_respectAttribute.Madduct,
                    MACLo = _respectAttribute.NACLow,
                    MACHi = _respectAttribute.NACHigh,
                    OutLo = (float)_respectAttribute.LowMassOut,
                    OutHi = (float)_respectAttribute.HighMassOut,
                    Zmin = _respectAttribute.MinZ,
                    Zmax = _respectAttribute.MaxZ
                };

                _nReSpectMassCount = 0;

                // On success, _nReSpectMassCount holds the number of zero-charge masses, and
                // GenerateResultCollectionReSpect checks it first.
                tResultReSpect = _respectWrapper.ChargeDeconvolve(delectroparas, _respectAttribute.MassTolerance, _respectAttribute.IsPpmTolerance, out _nReSpectMassCount);
                if (tResultReSpect != PPL_Interface.PPL_Result.PPL_NO_ERROR)
                {
                    this.ErrorCode = 3;
                    this.ErrorString = "Deconvolution failed: Couldn't perform charge state deconvolution.";
                    return;
                }

                GenerateResultCollectionReSpect();

                // These flags change only after the whole chain and result building have
                // completed.
                this.HaveUnprocessedInputSpectrum = false;
                this.HaveDeconvolutionResults = true;
            }
            catch (Exception ex)
            {
                this.ErrorCode = 3;
                this.ErrorString = "ReSpect failed to complete with exception message: " + ex.Message;
                throw new Exception("ReSpect failed to complete with exception message: " + ex.Message);
            }
        }
        
        #endregion

        #endregion

        /// <summary>
        /// Generate ReSpect peak models on demand.
        /// Caution: This operation remodels peaks as a side effect.
        /// </summary>
        private List<PPL_PEAK_PARMS> GeneratePeakModelsReSpect()
        {
            List<PPL_PEAK_PARMS> peakModels = new List<PPL_PEAK_PARMS>();
            // At least one model is built, even when NPeakModels is zero or negative.
            int peakModelCount = Math.Max(_respectAttribute.NPeakModels, 1);
            // Splits the input m/z range into equal windows and centres each model at a window
            // midpoint. For example, 500 to 2500 with 4 models gives windows of 500 and centres at
            // 750, 1250, 1750 and 2250.
            double werror = (_respectAttribute.HighMZ - _respectAttribute.LowMZ) / peakModelCount;
            double dmz = _respectAttribute.LowMZ + 0.5 * werror;

            // set default peak width description:

            double minDelta = 1;

            for (int jj = 0; jj < peakModelCount; jj++)
            {
                PPL_PEAK_PARMS peakModel = new PPL_PEAK_PARMS() {
                    centre = 0, height = 1000, left_shape = (float)_respectAttribute.TargetPeakShapeL, right_shape = (float)_respectAttribute.TargetPeakShapeR 
                };

                int indMZ = 0;

                // Finds the index of the first profile point above the window centre, or the last
                // index if none is above it. The model centre is stored as this point index, so
                // the widths below are in point units.
                for (int i = 0; i < this.ProfileSpectrum.Position.Count; i++)
                {
                    indMZ = i;
                    if (this.ProfileSpectrum.Position[i] > dmz)
                        break;
                    
                }

                peakModel.centre = indMZ;
                // Doubles the previous spacing estimate, then lowers it to the smallest point
                // spacing near the centre. The first window can therefore start no higher than 2,
                // and a window with too few points keeps the doubled value.
                minDelta = 2.0*minDelta;

                // The neighbourhood covers up to five points on each side of the centre index,
                // clipped to the array. Spacings are compared between consecutive points from ilo
                // to ihi-1.
                int ilo = Math.Max(0, indMZ - 5);
                int ihi = Math.Min(indMZ + 5, this.ProfileSpectrum.Position.Count - 1);

                for (int i = ilo + 1; i < ihi; i++)
                {
                    if (minDelta > this.ProfileSpectrum.Position[i] - this.ProfileSpectrum.Position[i - 1])
                        minDelta = this.ProfileSpectrum.Position[i] - this.ProfileSpectrum.Position[i - 1];

                }

                // A generated model starts from an FWHM of 0.17. It switches to a resolution-based
                // width when PeakModelType contains "default", case-insensitively. A "nucleotide"
                // model class divides the width by the square root of 1.2572.
                if (_respectAttribute.DoGeneratePeakModel)
                {
                    double fwhm = 0.17;
                    if (this.MethodReSpect.PeakModelType.ToLower().IndexOf("default") >= 0)
                    {
                        fwhm = _respectAttribute.CalculateHalfWidth(dmz);
                    }

                    if (this.MethodReSpect.PeakModelClass.ToLower().IndexOf("nucleotide") >= 0)
                    {
                        fwhm = fwhm / Math.Sqrt(1.2572);
                    }

                    // Converts the m/z width into point units. For example, an FWHM of 0.05 with
                    // 0.01 spacing gives 5 points on each side.
                    double fwhmOut = fwhm / minDelta;
                    peakModel.left_width = (float)fwhmOut;
                    peakModel.right_width = (float)fwhmOut;
                }
                else
                {
                    // Otherwise the configured left and right m/z widths are converted to point
                    // units with the same local spacing.
                    peakModel.left_width = (float)(_respectAttribute.TargetPeakWidthL / minDelta);
                    peakModel.right_width = (float)(_respectAttribute.TargetPeakWidthR / minDelta);
                }

                peakModels.Add(peakModel);
                dmz = dmz + werror;
            }
            
            // Picks the middle model by integer division, so 4 models give index 1. Its widths are
            // converted back to m/z using the spacing found for the last window.
            int iw = Convert.ToInt32((peakModels.Count - 1) / 2);
            _respectAttribute.NPeakModels = peakModels.Count;
            _respectAttribute.TargetPeakWidthL = minDelta * peakModels[iw].left_width;
            _respectAttribute.TargetPeakWidthR = minDelta * peakModels[iw].right_width;

            return peakModels;
        }

        /// <summary>
        /// Generate output structure for I/O name convention.
        /// </summary>
        private void GenerateResultCollectionReSpect()
        {
            // The outputs are reset before the early returns, so a run with no masses leaves an
            // empty spectrum and an empty collection.
            this.DeconvolutedSpectrum = (new Spectrum()
            {
                IsCentroid = false,
                Position = new List<double>(),
                Intensity = new List<double>()
            });

            this.ResultCollectionReSpect = new CollectionGroupResultData<ItemResultDataReSpect>();

            if (_nReSpectMassCount <= 0) // nothing was deconvolved
            {
                return;
            }

            List<MASS_PEAK> massPeaks = new List<MASS_PEAK>();
            _respectWrapper.GetZeroChargeMasses(out massPeaks);

            if (massPeaks.Count <= 0) // nothing was deconvolved
            {
                return;
            }

            // The extent covers all masses, including those outside the output range. For example,
            // masses of 15000 and 30000 give a grid from 14900 to 30100, which is 152000 bins of
            // 0.1 Da.
            _dMinMass = 1e+9;
            _dMaxMass = 0;
            for (int tMasses = 0; tMasses < massPeaks.Count; tMasses++)
            {
                if (massPeaks[tMasses].m < _dMinMass)
                {
                    _dMinMass = massPeaks[tMasses].m;
                }

                if (massPeaks[tMasses].m > _dMaxMass)
                {
                    _dMaxMass = massPeaks[tMasses].m;
                }
            }

            _dMinMass = Math.Max(0, _dMinMass - 100);
            _dMaxMass = _dMaxMass + 100;

            _tempCollectionReSpect = new CollectionGroupResultData<ItemResultDataReSpect>();

            // The maximum is taken only over masses that pass the output-range filter below.
            _dMaxIntensity = 0;
            for (int ii = 0; ii < massPeaks.Count; ii++)
            {
                // Filter on mass range:
                if (massPeaks[ii].m < _respectAttribute.LowMassOut || massPeaks[ii].m > _respectAttribute.HighMassOut)
                    continue;

                List<XYZC> tAssociatedChargeStates;
                // Contributing peaks are looked up by each mass's position in massPeaks, so
                // skipping out-of-range masses does not shift the indices.
                _respectWrapper.GetContributingPeaks(ii, out tAssociatedChargeStates);

                // SumIntensity is filled by the loop below. RelativeAbundance is filled later by
                // GenerateComponentList.
                GroupResultData<ItemResultDataReSpect> tLocalGroupResults = new GroupResultData<ItemResultDataReSpect>
                {
                    MonoisotopicMass = (double)(massPeaks[ii].m),
                    Intensity = (double)(massPeaks[ii].i),
                    SumIntensity = 0,
                    NumberOfChargeStates = tAssociatedChargeStates.Count,
                    RelativeAbundance = 0,
                    DeltaMonoisotopicMass = massPeaks[ii].dm,
                    ItemResultDataList = new CollectionChargeStates<ItemResultDataReSpect>()
                };

                int cc = 0;
                double avei = 0;
                double avex = 0;
                double avex2 = 0;
                double sigmax = 0;
                double sigmaPpm = 0;
                for (int jj = 0; jj < tAssociatedChargeStates.Count; jj++)
                {
                    // Calculate neutral mass from m/z and charge:
                    double mFirst = massPeaks[ii].m;
                    double xSecond = tAssociatedChargeStates[jj].x;
                    int cSecond = tAssociatedChargeStates[jj].c;
                    double madductSecond = _respectAttribute.Madduct;
                    // Rebuilds each charge state's neutral mass as (m/z - adduct) × z. For
                    // example, (1001.007 - 1.007) × 10 = 10000.
                    double mSecond = (xSecond - madductSecond) * cSecond;
                    // The ppm delta is taken relative to the deconvolved mass. For example,
                    // 10000.5 against 10000 gives 50 ppm.
                    ItemResultDataReSpect itemResultReSpect = new ItemResultDataReSpect
                    {
                        AverageMass = mSecond,
                        Charge = tAssociatedChargeStates[jj].c,
                        DeltaFromAverageDa = mSecond - mFirst,
                        DeltaFromAveragePpm = 1e6 * (mSecond - mFirst) / mFirst,
                        DeltaMass = mSecond - mFirst, // keep both of these to keep legacy support
                        Mz = tAssociatedChargeStates[jj].x,
                        Intensity = tAssociatedChargeStates[jj].y,
                        MzError = tAssociatedChargeStates[jj].xerr
                    };

                    tLocalGroupResults.SumIntensity = tLocalGroupResults.SumIntensity + itemResultReSpect.Intensity;
                    tLocalGroupResults.ItemResultDataList.Add(itemResultReSpect);

                    cc = cc + 1;
                    avei = avei + itemResultReSpect.Intensity;
                    avex = avex + itemResultReSpect.Intensity * mSecond;
                    avex2 = avex2 + itemResultReSpect.Intensity * mSecond * mSecond;
                }

                // Uses the same intensity basis that GenerateComponentList later compares with the
                // threshold.
                if (this.DoUseComponentIntensity)
                {
                    if (massPeaks[ii].i > _dMaxIntensity)
                    {
                        _dMaxIntensity = massPeaks[ii].i;
                    }
                }
                else
                {
                    if (avei > _dMaxIntensity)
                    {
                        _dMaxIntensity = avei;
                    }
                }

                // A spread needs at least two charge states with positive total intensity.
                // Otherwise sigmax is 0, and sigmaPpm is also 0.
                if (cc <= 1 || avei <= 0)
                {
                    sigmax = 0;
                }
                else
                {
                    avex = avex / avei;
                    // Computes the intensity-weighted variance as E[m²] - E[m]², then scales the
                    // standard deviation by cc/(cc-1). For example, equal intensities at 10000 and
                    // 10002 give 1, which becomes 2 Da, or about 200 ppm.
                    sigmax = Math.Sqrt(avex2 / avei - (avex * avex));
                    sigmax = sigmax * cc / (cc - 1);
                    if (avex > 0)
                    {
                        sigmaPpm = 1e6 * sigmax / avex;
                    }
                }

                tLocalGroupResults.StdDeviationMass = sigmax;
                tLocalGroupResults.StdDeviationPpm = sigmaPpm;
                tLocalGroupResults.ItemResultDataListSize = tLocalGroupResults.ItemResultDataList.Count;
                _tempCollectionReSpect.Add(tLocalGroupResults);
            }

            _dIntensityThreshold = 0;

            if (0 < this.MethodReSpect.RelativeAbundanceThreshold)
            {
                // Converts the percentage into an absolute intensity. For example, a maximum of
                // 2e6 with a 5% threshold gives 1e5.
                _dIntensityThreshold = _dMaxIntensity * this.MethodReSpect.RelativeAbundanceThreshold / 100 - double.Epsilon;
            }

            // The score threshold is ignored here because thresholding is off. The list is built
            // first, then scored, then sorted by mass, so scoring indices refer to the unsorted
            // order.
            GenerateComponentList(-999999, false);
            CalculateScoreReSpect();
            ResultCollectionReSpect.Sort((x, y) => x.MonoisotopicMass.CompareTo(y.MonoisotopicMass));

            // IDs and ComponentIDs follow ascending mass order.
            for (int ii = 0; ii < ResultCollectionReSpect.Count; ii++)
            {
                ResultCollectionReSpect[ii].ID = ii;
                ResultCollectionReSpect[ii].ComponentID = RunIDString + "_" + ii;
                ResultCollectionReSpect[ii].StartRT = StartRT;
                ResultCollectionReSpect[ii].StopRT = StopRT;
            }

            // The adduct is added after scoring and spectrum building, so all of those use neutral
            // masses.
            if (this.MethodReSpect.IncludeAdductWithOutputMass)
            {
                AddAdductMass();
            }
        }

        /// <summary>
        /// Rebuild the component list from the deconvolution results, optionally
        /// applying a score threshold, and regenerate the deconvoluted spectrum.
        /// </summary>
        /// <param name="scoreThreshold">Score threshold to use for componentlist update</param>
        /// <param name="doApplyThreshold">Whether to apply the threshold</param>
        internal void GenerateComponentList(double scoreThreshold, bool doApplyThreshold)
        {
            // Nothing is done before the first successful result build.
            if (this._tempCollectionReSpect == null)
            {
                return;
            }

            this.ResultCollectionReSpect = new CollectionGroupResultData<ItemResultDataReSpect>();
            if (doApplyThreshold)
            {
                // When thresholding is applied, the threshold used is recorded in the method
                // settings.
                MethodReSpect.QualityScoreThreshold = scoreThreshold;
            }

            // Gives the number of 0.1 Da bins over the padded mass extent. For example, a span of
            // 15200 Da gives 152000 bins.
            int numberOfBins = Convert.ToInt32((_dMaxMass - _dMinMass) / MassBin);
            Dictionary<int, double> intervalIntensities = new Dictionary<int, double>();
            _totalIntensity = 0;

            for (int ii = 0; ii < this._tempCollectionReSpect.Count; ii++)
            {
                GroupResultData<ItemResultDataReSpect> itemResultReSpect = this._tempCollectionReSpect[ii];
                double compareIntensity = this.DoUseComponentIntensity ? itemResultReSpect.Intensity : itemResultReSpect.SumIntensity;

                // The abundance filter runs before the score filter. A skipped component adds
                // nothing to the spectrum or to the abundance totals.
                if (compareIntensity < _dIntensityThreshold)
                {
                    continue;
                }

                if (doApplyThreshold && _tempCollectionReSpect[ii].Score < scoreThreshold)
                {
                    continue;
                }

                if (_dMaxIntensity > 0)
                {
                    // Relative abundance is a percentage of _dMaxIntensity. Summing these
                    // percentages lets each kept component's FractionalAbundance add up to 1.
                    itemResultReSpect.RelativeAbundance = 100 * compareIntensity / _dMaxIntensity;
                    _totalIntensity += itemResultReSpect.RelativeAbundance;
                }

                ResultCollectionReSpect.Add(itemResultReSpect);

                int numberOfChargeStates = itemResultReSpect.ItemResultDataList.Count;
                // The first and last charge states supply the charges used in the fallback width
                // below.
                int minZ = itemResultReSpect.ItemResultDataList[0].Charge;
                int maxZ = itemResultReSpect.ItemResultDataList[numberOfChargeStates - 1].Charge;

                // Fallback width: 0.1 × (left + right peak width) × (maxZ + minZ). For example,
                // widths of 0.02 and 0.02 with charges 10 and 20 give 0.12 Da.
                double massBinWidth = MassBin * (_respectAttribute.TargetPeakWidthL + _respectAttribute.TargetPeakWidthR) * (maxZ + minZ);
                if (_doUseMzError)
                {
                    massBinWidth = itemResultReSpect.DeltaMonoisotopicMass;
                }

                // When both target widths are essentially zero, no Gaussian is drawn, but the
                // component stays in the list.
                if (!(_respectAttribute.TargetPeakWidthL < 1e-9 && _respectAttribute.TargetPeakWidthR < 1e-9))
                {
                    // massID is the bin nearest the mass, and iWidth is the half-width in bins.
                    // For example, a width of 0.12 gives 3 × 0.12 / 0.1 = 3.6, which rounds to 4.
                    int massID = Convert.ToInt32((itemResultReSpect.MonoisotopicMass - _dMinMass) / MassBin);
                    int iWidth = Convert.ToInt32(NSigmas * massBinWidth / MassBin);
                    // The first and last offsets only create zero-valued bins, so the peak falls
                    // to zero at its edges. The weighted offsets run from iWidth+1 bins below the
                    // centre bin to iWidth-1 bins above it.
                    for (int jj = -1; jj < 2 * iWidth + 1 + 1; jj++)
                    {
                        int kk = massID + jj - iWidth - 1;

                        // Bins outside the padded grid are dropped.
                        if (kk < 0 || kk >= numberOfBins)
                            continue;

                        if (!intervalIntensities.ContainsKey(kk))
                        {
                            intervalIntensities.Add(kk, 0);
                        }

                        if (0 <= jj && jj < 2 * iWidth + 1)
                        {
                            // Adds intensity × exp(-(d/width)²), where d is the distance in Da
                            // from the mass. At one width away the added value is about 0.37 of
                            // the intensity, and overlapping components add together.
                            intervalIntensities[kk] += compareIntensity * Math.Exp(-Math.Pow((jj - iWidth - 1) * MassBin / massBinWidth, 2));
                        }
                    }
                }
            }

            DeconvolutedSpectrum = (new Spectrum()
            {
                IsCentroid = false,
                Position = new List<double>(),
                Intensity = new List<double>()
            });

            // Only bins that were touched are emitted, in ascending mass order. Each position is
            // bin × 0.1 + _dMinMass.
            for (int ii = 0; ii < numberOfBins; ii++)
            {
                if (intervalIntensities.ContainsKey(ii))
                {
                    double mm = MassBin * ii + _dMinMass;
                    DeconvolutedSpectrum.Position.Add(mm);
                    DeconvolutedSpectrum.Intensity.Add(intervalIntensities[ii]);
                }
            }

            for (int ii = 0; ii < ResultCollectionReSpect.Count; ii++)
            {
                if (_totalIntensity > 0)
                {
                    // With no positive abundance total, FractionalAbundance is left untouched.
                    ResultCollectionReSpect[ii].FractionalAbundance = ResultCollectionReSpect[ii].RelativeAbundance / _totalIntensity;
                }
            }

        }

        /// <summary>
        /// Add adduct mass to monoisotopic mass and all
        /// average masses for charge envelope for all components in the
        /// ResultCollectionReSpect. Also apply the adducts to the masses
        /// of the <see cref="DeconvolutedSpectrum"/>.
        /// </summary>
        internal void AddAdductMass()
        {
            // Adds the signed adduct, so negative mode lowers the masses. Each call adds it again.
            // The delta and ppm fields of the charge states are not changed.
            for (int compID = 0; compID < ResultCollectionReSpect.Count; compID++)
            {
                ResultCollectionReSpect[compID].MonoisotopicMass += _respectAttribute.Madduct;

                for (int csID = 0; csID < ResultCollectionReSpect[compID].ItemResultDataList.Count; csID++)
                {
                    ResultCollectionReSpect[compID].ItemResultDataList[csID].AverageMass += _respectAttribute.Madduct;
                }
            }

            for (int i = 0; i < DeconvolutedSpectrum.Position.Count; i++)
            {
                // Shifts every spectrum bin by the same adduct, so the spectrum stays aligned with
                // the component masses.
                DeconvolutedSpectrum.Position[i] += _respectAttribute.Madduct;
            }
        }

        /// <summary>
        /// Calculate score for ReSpect components and
        /// also applys intensity profile corrections if enabled.
        /// </summary>
        private void CalculateScoreReSpect()
        {
            // Scores the list just built by GenerateComponentList, and does nothing when that list
            // is empty.
            if (ResultCollectionReSpect.Count == 0)
            {
                return;
            }

            // The profile's m/z span acts as the normalising scale in the log terms of the score.
            double mzDelta = Math.Abs(ProfileSpectrum.Position[ProfileSpectrum.Position.Count - 1] - ProfileSpectrum.Position[0]);
      
            List<bool> isValid = new List<bool>();
            List<double> intensityList = new List<double>();
            double intensityTest = 0;

            int nResults = ResultCollectionReSpect.Count;

            // Records each component's strongest charge state and the strongest one overall. Every
            // component starts out valid.
            for (int ii = 0; ii < nResults; ii++)
            {
                CollectionChargeStates<ItemResultDataReSpect> chargeStates = ResultCollectionReSpect[ii].ItemResultDataList;
                double imax = 0;
                for (int jj = 0; jj < chargeStates.Count; jj++)
                {
                    if (chargeStates[jj].Intensity > imax)
                        imax = chargeStates[jj].Intensity;
                }

                intensityList.Add(imax);
                if (imax > intensityTest)
                    intensityTest = imax;

                isValid.Add(true);
            }

            // For example, a strongest intensity of 50000 gives a cutoff of 500.
            double intensityThreshold = _intensityThresholdScale * intensityTest;

            if (!_doUseIntensityThreshold)
                intensityThreshold = 0.0;

            List<List<int>> iComponentsForThisPeak;
            List<double> mzForThisPeak;
            List<List<int>> iPeaksForThisComponent; 
            List<List<int>> iSharedPeaksForThisComponent;
            List<List<int>> iSharedPeakIndicesForThisComponent; 

            // Returns, for each component, the other components that share a significant peak with
            // it without a consistent charge offset. The creeper penalty below uses this list.
            List<List<int>> adjacentNeighbors =
                GetAdjacencyInfo(out iComponentsForThisPeak, out mzForThisPeak, out iPeaksForThisComponent, out iSharedPeaksForThisComponent, out iSharedPeakIndicesForThisComponent);

            List<double> lco = new List<double>();
            List<double> rlp = new List<double>();
            double lcMin = 9e+99;
            double lcMax = -9e+99;

            for (int ii = 0; ii < nResults; ii++)
            {
                List<double> yi = new List<double>();
                List<double> yiNg = new List<double>();
                List<double> avemi = new List<double>();
                List<int> z = new List<int>();
                List<double> xErri = new List<double>();

                double mass = 0;
                double avem = 0.0;
                double avemx = 0.0;
                double norm = 0.0;
                int nPoints = 0;

                lco.Add(0);
                rlp.Add(0);
                CollectionChargeStates<ItemResultDataReSpect> chargeStates = ResultCollectionReSpect[ii].ItemResultDataList;
                int thisCount = chargeStates.Count;

                for (int jj = 0; jj < thisCount; jj++)
                {
                    // Only the intensity above the cutoff is used as a weight. Points at or below
                    // the cutoff are left out of every sum.
                    double yiNorm = chargeStates[jj].Intensity - intensityThreshold;

                    if (yiNorm <= 0)
                    {
                        continue;
                    }

                    nPoints++;
                    yi.Add(chargeStates[jj].Intensity);
                    yiNg.Add(yiNorm);
                    avemi.Add(chargeStates[jj].AverageMass);
                    z.Add(chargeStates[jj].Charge);
                    xErri.Add(chargeStates[jj].MzError);
                    mass = mass + chargeStates[jj].AverageMass;
                    avem = avem + yiNorm * chargeStates[jj].AverageMass;
                    norm = norm + yiNorm;
                    // Rebuilds the neutral mass from m/z and charge, weighted by the same
                    // intensities, for the observed-error floor.
                    double mz = (chargeStates[jj].Mz - _respectAttribute.Madduct) * chargeStates[jj].Charge;
                    avemx = avemx + yiNorm * mz;
                }

                // A component with no surviving points scores -7777 and is marked invalid. It is
                // then skipped by the harmonic, correction and neighbour penalty steps.
                if (nPoints <= 0)
                {
                    ResultCollectionReSpect[ii].Score = -7777;
                    isValid[ii] = false;
                    continue;
                }

                // use 0=ApplyAlgo value, 1=simple average(no intensity), 2= weighted average(w/ intensity);
                // RawScore to be calculated relative to this mass allowing for average mass to be used for Rank scoring

                mass = mass / nPoints;
                // mass is the plain mean and avem is the weighted mean. Both are averages of
                // neutral masses.
                avem = avem / norm; // these intensity weighted values are prefered
                avemx = avemx / norm;

                double massUsed;
                switch (_iAverageMassMode)
                {
                    case 0:
                        massUsed = ResultCollectionReSpect[ii].MonoisotopicMass;
                        break;
                    case 1:
                        massUsed = mass;
                        break;
                    case 2:
                        massUsed = avem;
                        break;
                    default:
                        massUsed = avem;
                        break;
                }

                // This distance is the floor for each point's error when _useObservedMzError is
                // set.
                double deltaFromAve = Math.Abs(ResultCollectionReSpect[ii].MonoisotopicMass - avemx);

                List<double> yErri = new List<double>();

                for (int jj = 0; jj < nPoints; jj++)
                {
                    // Each point's deviation from the weighted mean mass is both the likelihood
                    // residual and the sort key for leaving out the largest shifts.
                    double xEstimatei = Math.Abs(avemi[jj] - avem);
                    yErri.Add(xEstimatei);
                }

                // Sorts the deviations in ascending order and reverses the indices, so sortedPeaks
                // lists the largest shifts first.
                int[] peakIndices = Enumerable.Range(0, yErri.Count).ToArray();
                double[] eArray = yErri.ToArray();
                Array.Sort(eArray, peakIndices);
                List<int> sortedPeaks = Enumerable.Reverse(peakIndices).ToList();
                
                double rawLikelihood = 0.0;
                double norm2 = 0.0;
                double norm1 = 0.0;
                double residual = 0.0;
                double minIntensity = 1.0e+99;
                double maxIntensity = 0.0;

                for (int jj = 0; jj < nPoints; jj++)
                {
                    double errcal;

                    if (_useReSpectMzError)
                    {
                        // Converts the m/z error into a neutral mass error. For example, 0.01 at
                        // charge 20 gives 0.2 Da.
                        errcal = xErri[jj] * z[jj];
                    }
                    else
                    {
                        errcal = 20 * _respectAttribute.MassTolerance;
                    }

                    if (_useObservedMzError)
                        errcal = Math.Max(errcal, deltaFromAve);

                    // For example, a deviation of 0.4 Da with an error of 0.2 gives 2, which
                    // subtracts 4 times the point's weight from the likelihood.
                    double diff1 = yErri[jj] / errcal;

                    if (_nIgnoreBiggestShifts > 0)
                    {
                        bool doContinue = false;

                        for (int kk = 0; kk < Math.Min(_nIgnoreBiggestShifts, sortedPeaks.Count); kk++)
                        {
                            if (jj == sortedPeaks[kk])
                            {
                                doContinue = true;
                                break;
                            }
                        }

                        if (doContinue)
                            continue;
                    }

                    rawLikelihood = rawLikelihood - yiNg[jj] * Math.Pow(diff1, 2);

                    norm2 = norm2 + yiNg[jj];
                    // Adds the log of the larger of the m/z error and the mass deviation divided
                    // by charge. Tighter charge series give lower residuals and higher scores.
                    double diffz = Math.Log(Math.Max(xErri[jj], Math.Abs(avemi[jj] - massUsed) / (z[jj])));
                    residual = residual + diffz;
                    norm1 = norm1 + yi[jj];
                    double yii = ResultCollectionReSpect[ii].ItemResultDataList[jj].Intensity;

                    if (yii < minIntensity)
                        minIntensity = yii;

                    if (yii > maxIntensity)
                        maxIntensity = yii;
                }

                // When every point was left out, the score becomes -9999. The component stays
                // valid with a profile correction of 0.
                if (norm2 <= 0)
                {
                    ResultCollectionReSpect[ii].Score = -9999.0;
                    continue;
                }

                // Score = mean weighted squared misfit - (Σ log error - n·log span) + log(mean
                // intensity / strongest intensity), converted to base 10. For example, a mean
                // intensity one tenth of the strongest adds -1 after conversion.
                ResultCollectionReSpect[ii].Score = rawLikelihood / norm2 - (residual - nPoints * System.Math.Log(mzDelta)) + (System.Math.Log(norm1) - System.Math.Log(nPoints * intensityTest));
                ResultCollectionReSpect[ii].Score = ResultCollectionReSpect[ii].Score / Math.Log(10);
                // The normalised likelihood is kept on its own so the harmonic test can compare
                // fits without the other terms.
                rlp[ii] = rawLikelihood / norm2;
                // Penalises dips or spikes within the charge-state envelope and is clamped below.
                // The clamped value feeds the harmonic test, the score adjustment and the
                // neighbour penalty.
                lco[ii] = IntensityProfileCorrection(ResultCollectionReSpect[ii].ItemResultDataList, maxIntensity, out double dMaxCorrection);

                if (lco[ii] < _intensityCorrectionLimit)
                    lco[ii] = _intensityCorrectionLimit;

                if (lco[ii] < lcMin)
                    lcMin = lco[ii];

                if (lco[ii] > lcMax)
                    lcMax = lco[ii];
            }

            if (_doHarmonicDetection)
            {
                // A lighter component whose charge states coincide in m/z with every k-th charge
                // state of a heavier component can be an artifact at 1/k of that mass.
                for (int thisResult = 0; thisResult < nResults; thisResult++)
                {
                    if (isValid[thisResult])
                    {
                        List<int> iBest = GetParentHarmonic(thisResult, out CollectionChargeStates<ItemResultDataReSpect> zBest, out int indexBest, out double minZef, out double maxZef, out int nHarmonicPeaks, out int nParentPeaks);
                        int nHarmonic = zBest.Count;

                        if (nHarmonic > 0)
                        {
                            // kMin is the smallest charge gap between consecutive matched parent
                            // charge states. GetParentHarmonic keeps only matches with at least
                            // two pairs, so kMin gets a value. For example, parent charges 20, 22
                            // and 24 give 2.
                            int nb = iBest.Count;
                            int kMin = 1000000;

                            for (int kk = 0; kk < nb; kk++)
                            {
                                if (kk >= 1)
                                {
                                    int delk = Math.Abs(zBest[kk].Charge - zBest[kk - 1].Charge);

                                    if (delk < kMin)
                                        kMin = delk;
                                }
                            }

                            // The lighter component is penalised only when all of these hold. The
                            // parent's profile is not too poor. The parent scores at least half as
                            // well. The parent's raw fit is not far worse. The parent spans at
                            // least as many peaks, unless the harmonic has two or fewer peaks and
                            // the parent scores lower.
                            if (!(lco[indexBest] < _intensityCorrectionPolymerThreshold))
                                if (!(ResultCollectionReSpect[indexBest].Score < _parentHarmonicScoreFraction * ResultCollectionReSpect[thisResult].Score))
                                    if (!(rlp[indexBest] < 0 && rlp[thisResult] < 0 && rlp[indexBest] < _parentRawScoreFactor * rlp[thisResult]))
                                        if (!(nParentPeaks < nHarmonicPeaks || nHarmonicPeaks <= 2 && ResultCollectionReSpect[indexBest].Score < ResultCollectionReSpect[thisResult].Score))
                                        {
                                            // For example, a parent of 20000 over a component of
                                            // 10000 gives 2. With kMin 2 they differ by less than
                                            // 0.1, so the lighter component loses 900.
                                            double relativeHarmonicMass = ResultCollectionReSpect[indexBest].MonoisotopicMass / ResultCollectionReSpect[thisResult].MonoisotopicMass;
                                            if (Math.Abs(kMin - relativeHarmonicMass) < MassBin)
                                                ResultCollectionReSpect[thisResult].Score = ResultCollectionReSpect[thisResult].Score - 900;
                                        }
                        }
                    }
                }
            }

            // scoreBest ends as the lowest valid score and scoreCandidate as the highest.
            // scorefinal keeps the scores before the profile correction, and the neighbour test
            // compares against those.
            double scoreBest = 1e+99;
            double scoreCandidate = -1e+99;
            double[] scorefinal = new double[nResults];

            for (int ii = 0; ii < nResults; ii++)
            {
                scorefinal[ii] = ResultCollectionReSpect[ii].Score;

                if (isValid[ii])
                {
                    // Adds the scaled profile correction only to valid components.
                    if (_intensityCorrectionScale > 0)
                        ResultCollectionReSpect[ii].Score = ResultCollectionReSpect[ii].Score + _intensityCorrectionScale * lco[ii];

                    if (scoreBest > ResultCollectionReSpect[ii].Score)
                        scoreBest = ResultCollectionReSpect[ii].Score;

                    if (scoreCandidate < ResultCollectionReSpect[ii].Score)
                        scoreCandidate = ResultCollectionReSpect[ii].Score;
                }
            }

            if (_doCreeperDetection)
            {
                int[] iBigRitzyNeighbors = new int[nResults];
                int[] iLittleRitzyNeighbors = new int[nResults];
                int[] iBigRitzyNeighborIndex = new int[nResults];
                int[] iLittleRitzyNeighborIndex = new int[nResults];
                double[] bigRitzyScore = new double[nResults];
                double[] bigRitzyIntensity = new double[nResults];
                double[] littleRitzyScore = new double[nResults];
                double[] littleRitzyIntensity = new double[nResults];

                for (int i = 0; i < nResults; i++)
                {
                    // A component's own values start as the bar to beat, so a neighbour is
                    // recorded as the strongest big or little one only if it exceeds them.
                    double isi = scorefinal[i];
                    double impi = ResultCollectionReSpect[i].SumIntensity;
                    double bigj = impi;
                    double bigScorej = isi;
                    double littlej = impi;
                    double littleScorej = isi;

                    for (int j = 0; j < adjacentNeighbors[i].Count; j++)
                    {
                        int jj = adjacentNeighbors[i][j];

                        if (!isValid[jj])
                            continue;

                        // For example, with an own SumIntensity of 1000, neighbours below 500 are
                        // skipped. With 10 charge states, neighbours with fewer than 5 are
                        // skipped.
                        if ((ResultCollectionReSpect[jj].SumIntensity < _ignoreTinyNeighborFraction * ResultCollectionReSpect[i].SumIntensity)
                            || ResultCollectionReSpect[jj].ItemResultDataList.Count < _ignoreShorterChainFraction * ResultCollectionReSpect[i].ItemResultDataList.Count)
                            continue;

                        double massAverage = ResultCollectionReSpect[i].MonoisotopicMass;
                        double deltaMass = Math.Abs(massAverage - ResultCollectionReSpect[jj].MonoisotopicMass);

                        if (deltaMass < _nearbyNeighborDelta && deltaMass < massAverage * _nearbyNeighborPpm / 1.0e+6)
                            continue;

                        // The neighbour's current score already includes its profile correction.
                        // The component's own score isi does not include its correction.
                        double scorej = ResultCollectionReSpect[jj].Score;
                        double impj = ResultCollectionReSpect[jj].SumIntensity;

                        // With a negative own score, doubling lowers the bar. For example, isi =
                        // -10 accepts any neighbour scoring above -20. A big neighbour also counts
                        // as a little one.
                        if (impj > _bigRitzyNeighborFraction * impi && scorej > _bigRitzyScoreFraction * isi)
                        {
                            iBigRitzyNeighbors[i]++;

                            if (impj > bigj && scorej > bigScorej)
                            {
                                bigj = impj;
                                bigScorej = scorej;
                                iBigRitzyNeighborIndex[i] = jj;

                                bigRitzyIntensity[i] = impj;
                                bigRitzyScore[i] = scorej;
                            }

                            iLittleRitzyNeighbors[i]++;
                        }
                        else if (impj > _littleRitzyNeighborFraction * impi && scorej > _littleRitzyScoreFraction * isi)
                        {
                            iLittleRitzyNeighbors[i]++;

                            if (impj > littlej && scorej > littleScorej)
                            {
                                littlej = impj;
                                littleScorej = scorej;
                                iLittleRitzyNeighborIndex[i] = jj;

                                littleRitzyIntensity[i] = impj;
                                littleRitzyScore[i] = scorej;
                            }
                        }
                    }
                }

                for (int i = 0; i < nResults; i++)
                {
                    if (!isValid[i])
                        continue;

                    bool doPenalize = false;
                    // A component is penalised when either rule's neighbour counts and profile
                    // limit are met.
                    if (iBigRitzyNeighbors[i] >= _nBigRitzyNeighbors
                        && iLittleRitzyNeighbors[i] >= _nLittleRitzyNeighbors && lco[i] < _dBadProfile)
                    {
                        doPenalize = true;
                    }

                    if (iBigRitzyNeighbors[i] >= _nBigRitzyNeighbors2 || iLittleRitzyNeighbors[i] >= _nLittleRitzyNeighbors2)
                    {
                        if (lco[i] < _dBadProfile2)
                            doPenalize = true;
                    }

                    if (doPenalize)
                        ResultCollectionReSpect[i].Score -= 2000 + Math.Abs(bigRitzyScore[i]);
                }
            }

            if (_doSigmoidRescaling)
            {
                // Skipped when all valid scores are equal. Otherwise every component, including
                // invalid ones, is mapped so that 24 becomes 50 and 36 becomes about 88.
                if (scoreCandidate > scoreBest)
                {
                    for (int i = 0; i < nResults; i++)
                    {
                        ResultCollectionReSpect[i].Score = 100 / (1 + Math.Exp(-(ResultCollectionReSpect[i].Score - 24) / 6));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the harmonic candidates for the specified component index.
        /// </summary>
        /// <param name="iSource">index of query component</param>
        /// <param name="bestCandidate">charge states of the best matching parent component</param>
        /// <param name="iBest">index of the best matching parent component</param>
        /// <param name="mzRangeMin">lowest m/z of the matched source charge states</param>
        /// <param name="mzRangeMax">highest m/z of the matched source charge states</param>
        /// <param name="nSourcePeaks">number of source charge states spanned by the match</param>
        /// <param name="nParentPeaks">number of parent charge states spanned by the match</param>
        /// <returns>indices of the source charge states matching the best parent candidate</returns>
        private List<int> GetParentHarmonic(int iSource, 
            out CollectionChargeStates<ItemResultDataReSpect> bestCandidate,
            out int iBest, out double mzRangeMin, out double mzRangeMax, out int nSourcePeaks, out int nParentPeaks)
        {
            // When no heavier component matches, the results are empty lists, iBest is -1 and all
            // spans are zero.
            List<int> bestIndices = new List<int>();
            bestCandidate = new CollectionChargeStates<ItemResultDataReSpect>();
            iBest = -1;
            mzRangeMin = 0;
            mzRangeMax = 0;
            nSourcePeaks = 0;
            nParentPeaks = 0;

            GroupResultData<ItemResultDataReSpect> sourceComponent = ResultCollectionReSpect[iSource];
            int nz = sourceComponent.ItemResultDataList.Count;

            if (nz <= 0)
                return bestIndices;

            // The profile m/z span normalises the log term in the candidate ranking, as in the
            // main score.
            double mzStart = ProfileSpectrum.Position[0];

            double mzStop = ProfileSpectrum.Position[ProfileSpectrum.Position.Count - 1];
            double mzRange = Math.Abs(mzStop - mzStart);

            double massSource = sourceComponent.MonoisotopicMass;

            // use nsigma for 1.0x tolerance due to nature of score penalty:
            double mzSigmaHarmonic = _dScaleSigmaMZ * _respectAttribute.MassTolerance;
            // These track the first and last matched charge-state positions of the best candidate
            // in the source and the parent.
            int iMinSource = 9999;
            int jMaxSource = -9999;
            int iMinParent = 9999;
            int jMaxParent = -9999;

            int nResults = ResultCollectionReSpect.Count;

            double fracBest = -9e+99;

            for (int ii = 0; ii < nResults; ii++)
            {
                double mzRangeMinHarmonic = 9e+99;
                double mzRangeMaxHarmonic = -9e+99;
                int iMinHp = 9999;
                int jMaxHp = -9999;
                int iMinHm = 9999;
                int jMaxHm = -9999;

                GroupResultData<ItemResultDataReSpect> thisComponent = ResultCollectionReSpect[ii];
                double thisMass = thisComponent.MonoisotopicMass;
                int nzi = thisComponent.ItemResultDataList.Count;

                // A candidate parent must be at least 1.1 times heavier. For example, a source of
                // 10000 only considers parents from 11000 upward.
                if (thisMass < 1.1 * massSource || nzi <= 0)
                    continue;

                double frac = thisMass / massSource;
                // The mass ratio must lie within 0.1 of an integer. For example, 20150/10000 =
                // 2.015 passes and 25000/10000 = 2.5 fails.
                double testFracRound = Math.Abs(frac - Math.Round(frac));

                if (testFracRound > MassBin)
                    continue;

                List<int> indices0 = new List<int>();
                CollectionChargeStates<ItemResultDataReSpect> theseCandidates = new CollectionChargeStates<ItemResultDataReSpect>();
                double guessMinus = 0;
                double totalMinus = 0;
                double nickMinus = 0;
                int nCandidates = 0;
                for (int jj = 0; jj < nz; jj++)
                {
                    int zd = sourceComponent.ItemResultDataList[jj].Charge;
                    // Computes the source's theoretical m/z at this charge as adduct + M/z. For
                    // example, 1.007 + 10000/10 = 1001.007.
                    double massAve = _respectAttribute.Madduct + massSource / zd;
                    double intensityd = sourceComponent.ItemResultDataList[jj].Intensity;

                    if (_respectAttribute.IsPpmTolerance)
                    {
                        // In ppm mode the sigma is rebuilt for each source charge state. For
                        // example, 10 ppm at m/z 1000 gives 0.01.
                        mzSigmaHarmonic = 1.0e-06 * sourceComponent.ItemResultDataList[jj].Mz * _respectAttribute.MassTolerance;
                    }

                    // A source state is skipped when its m/z is not above the parent's first
                    // listed m/z plus one sigma.
                    if (sourceComponent.ItemResultDataList[jj].Mz < thisComponent.ItemResultDataList[0].Mz + mzSigmaHarmonic)
                        continue;

                    // The scan stops once a parent m/z lies more than NSigmas sigma above the
                    // source m/z. This relies on the parent's charge states being listed in
                    // ascending m/z.
                    for (int ll = 0; ll < nzi; ll++)
                    {
                        int zp = thisComponent.ItemResultDataList[ll].Charge;
                        double massAve2 = _respectAttribute.Madduct + thisMass / zp;

                        double dmass1 = Math.Abs(massAve - massAve2);

                        if (massAve2 - massAve > NSigmas * mzSigmaHarmonic)
                            break;

                        if (dmass1 > NSigmas * mzSigmaHarmonic)
                            continue;

                        // Scaling the m/z mismatch by the source charge turns it into a
                        // neutral-mass mismatch for the weighted squared term.
                        double dmass2 = zd * dmass1;

                        theseCandidates.Add(thisComponent.ItemResultDataList[ll]);
                        indices0.Add(jj);

                        guessMinus = guessMinus - Math.Pow(dmass2, 2) * intensityd;
                        totalMinus = totalMinus + intensityd;
                        nickMinus = nickMinus + Math.Log(dmass1);
                        nCandidates++;

                        // Find lower mz boundary of harmonic components:
                        if (mzRangeMinHarmonic > massAve)
                        {
                            mzRangeMinHarmonic = massAve;
                        }

                        // Find upper mz boundary of harmonic components:
                        if (mzRangeMaxHarmonic < massAve)
                        {
                            mzRangeMaxHarmonic = massAve;
                        }

                        if (iMinHp > jj)
                        {
                            iMinHp = jj;
                        }

                        if (jMaxHp < jj)
                        {
                            jMaxHp = jj;
                        }

                        if (iMinHm > ll)
                        {
                            iMinHm = ll;
                        }

                        if (jMaxHm < ll)
                        {
                            jMaxHm = ll;
                        }
                    }
                }

                // A candidate needs at least two matched pairs and positive matched intensity.
                if (nCandidates <= 0 || totalMinus <= 0 || indices0.Count <= 1)
                    continue;

                // choice for fraction set as guessMinus/totalMinus - (nickMinus - nCandidates * Math.Log(mzRange))
                double fracB = guessMinus / totalMinus - (nickMinus - nCandidates * Math.Log(mzRange));

                // The first acceptable candidate always beats the initial -9e+99, and a later
                // candidate replaces it only if its fracB is higher.
                if (fracB > fracBest)
                {
                    fracBest = fracB;
                    iBest = ii;
                    bestIndices = new List<int>();
                    bestCandidate = new CollectionChargeStates<ItemResultDataReSpect>();

                    for (int iz = 0; iz < theseCandidates.Count; iz++)
                    {
                        bestIndices.Add(indices0[iz]);
                        bestCandidate.Add(theseCandidates[iz]);
                    }

                    mzRangeMin = mzRangeMinHarmonic;
                    mzRangeMax = mzRangeMaxHarmonic;
                    iMinSource = iMinHp;
                    jMaxSource = jMaxHp;
                    iMinParent = iMinHm;
                    jMaxParent = jMaxHm;
                }
            }

            // Spans count positions from first to last match. For example, matched source
            // positions 2 through 5 give 4.
            nSourcePeaks = Math.Max(0, jMaxSource + 1 - iMinSource);
            nParentPeaks = Math.Max(0, jMaxParent + 1 - iMinParent);

            return bestIndices;
        }

        /// <summary>
        /// Return adjacency info for ReSpect analysis.
        /// </summary>
        private List<List<int>> GetAdjacencyInfo(
            out List<List<int>> iComponentsForThisPeak,  
            out List<double> mzForThisPeak,  
            out List<List<int>> iPeaksForThisComponent, 
            out List<List<int>> iSharedPeaksForThisComponent,
            out List<List<int>> iSharedPeakIndicesForThisComponent)
        {
            // Flattens every charge state of every component into an m/z record that remembers its
            // component and position.
            double[] componentMaximumIntensity = new double[ResultCollectionReSpect.Count];
            List<MzPeakInfo> mzPeakInfos = new List<MzPeakInfo>();

            for (int iComponent = 0; iComponent < ResultCollectionReSpect.Count; iComponent++)
            {
                componentMaximumIntensity[iComponent] = 0;
                for (int jPeak = 0; jPeak < ResultCollectionReSpect[iComponent].ItemResultDataList.Count; jPeak++)
                {
                    if (ResultCollectionReSpect[iComponent].ItemResultDataList[jPeak].Intensity > componentMaximumIntensity[iComponent])
                    {
                        componentMaximumIntensity[iComponent] = ResultCollectionReSpect[iComponent].ItemResultDataList[jPeak].Intensity;
                    }

                    MzPeakInfo mzPeakInfo = new MzPeakInfo()
                    {
                        mz = ResultCollectionReSpect[iComponent].ItemResultDataList[jPeak].Mz,
                            iComponent = iComponent,
                            jPeak = jPeak
                    };

                    mzPeakInfos.Add(mzPeakInfo);
                }
            }

            // Sorting by m/z puts peaks from different components that coincide next to each
            // other.
            mzPeakInfos.Sort((x, y) => x.mz.CompareTo(y.mz));
            iPeaksForThisComponent = new List<List<int>>();
            for (int iComponent = 0; iComponent < ResultCollectionReSpect.Count; iComponent++)
            {
                iPeaksForThisComponent.Add(new List<int>());
            }

            List<List<MzPeakInfo>> iGroupedPeaks = new List<List<MzPeakInfo>>();
            iComponentsForThisPeak = new List<List<int>>();
            List<List<int>> iPeakForThisComponent = new List<List<int>>();
            mzForThisPeak = new List<double>();

            // The absolute tolerance is 3 × MassTolerance. In ppm mode, the loop below recomputes
            // it from the mean m/z of each adjacent pair.
            double mzDif = _dScaleSigmaMZ * _respectAttribute.MassTolerance;
            iGroupedPeaks.Add(new List<MzPeakInfo>());
            iComponentsForThisPeak.Add(new List<int>());
            iPeakForThisComponent.Add(new List<int>());
            iGroupedPeaks[0].Add(mzPeakInfos[0]);
            iPeaksForThisComponent[mzPeakInfos[0].iComponent].Add(0);
            double mzHigh;
            double mzLow = mzPeakInfos[0].mz;
            double mzNext = mzPeakInfos[0].mz;
            for (int iMzPeak = 1; iMzPeak < mzPeakInfos.Count; iMzPeak++)
            {
                if (_respectAttribute.IsPpmTolerance)
                {
                    // For example, 10 ppm at about m/z 1000 gives 5e-7 × 2000 × 10 = 0.01.
                    mzDif = _dScaleSigmaPPM * 5.0e-07 * (mzPeakInfos[iMzPeak].mz + mzPeakInfos[iMzPeak - 1].mz) * _respectAttribute.MassTolerance;
                }

                // Each m/z is compared with the previous one rather than with the group start.
                // With a tolerance of 0.01, the values 1000.000, 1000.008 and 1000.016 all fall
                // into one group.
                if (mzPeakInfos[iMzPeak].mz - mzPeakInfos[iMzPeak - 1].mz < mzDif)
                {
                    mzNext = mzPeakInfos[iMzPeak].mz;
                }
                else
                {
                    // A group's m/z is the midpoint of its first and last member.
                    mzForThisPeak.Add(0.5 * (mzLow + mzNext));
                    iGroupedPeaks.Add(new List<MzPeakInfo>());
                    iComponentsForThisPeak.Add(new List<int>());
                    iPeakForThisComponent.Add(new List<int>());
                    mzLow = mzPeakInfos[iMzPeak].mz;
                    mzNext = mzPeakInfos[iMzPeak].mz;
                }

                int iThisPeak = iComponentsForThisPeak.Count - 1;
                iGroupedPeaks[iThisPeak].Add(mzPeakInfos[iMzPeak]);

                int iComponent = mzPeakInfos[iMzPeak].iComponent;
                // Group indices are appended to each component's list in ascending m/z order of
                // its peaks.
                iPeaksForThisComponent[iComponent].Add(iThisPeak);
            }

            mzHigh = mzPeakInfos[mzPeakInfos.Count - 1].mz;
            mzForThisPeak.Add(0.5 * (mzLow + mzHigh));

            for (int iThisPeak = 0; iThisPeak < iGroupedPeaks.Count; iThisPeak++)
            {
                // Sorting each group by component keeps iGroupedPeaks, iComponentsForThisPeak and
                // iPeakForThisComponent parallel, which the indB lookup below relies on.
                iGroupedPeaks[iThisPeak].Sort((x, y) => x.iComponent.CompareTo(y.iComponent));
                for (int jPeak = 0; jPeak < iGroupedPeaks[iThisPeak].Count; jPeak++)
                {
                    iComponentsForThisPeak[iThisPeak].Add(iGroupedPeaks[iThisPeak][jPeak].iComponent);
                    iPeakForThisComponent[iThisPeak].Add(iGroupedPeaks[iThisPeak][jPeak].jPeak);
                }
            }

            int tempResultCount = ResultCollectionReSpect.Count;
            // Counts how often a significant peak of one component falls in a group with a peak of
            // another component.
            int[,] sharedPeakCounter = new int[tempResultCount, tempResultCount];

            List<List<int>> adjacentNeighbors = new List<List<int>>();
            iSharedPeaksForThisComponent = new List<List<int>>();
            iSharedPeakIndicesForThisComponent = new List<List<int>>();
            for (int i = 0; i < ResultCollectionReSpect.Count; i++)
            {
                // Per other component, these arrays track the charges of the last shared pair and
                // how many shared peaks kept a consistent charge offset.
                int[] previousCharge = new int[tempResultCount];
                int[] previousComponentIndex = new int[tempResultCount];
                int[] priorProtectedIndex = new int[tempResultCount];

                int rowA = i;
                adjacentNeighbors.Add(new List<int>());
                iSharedPeaksForThisComponent.Add(new List<int>());
                iSharedPeakIndicesForThisComponent.Add(new List<int>());

                for (int j = 0; j < iPeaksForThisComponent[rowA].Count; j++)
                {
                    // Peaks below 10% of the component's strongest peak are not counted as shared.
                    if (ResultCollectionReSpect[i].ItemResultDataList[j].Intensity >= _ignoreSmallPeaksFraction * componentMaximumIntensity[i])
                    {
                        int colA = ResultCollectionReSpect[i].ItemResultDataList[j].Charge;
                        int listIndex = iPeaksForThisComponent[rowA][j];

                        for (int k = 0; k < iComponentsForThisPeak[listIndex].Count; k++)
                        {
                            int colB = iComponentsForThisPeak[listIndex][k];

                            if (rowA != colB)
                            {
                                sharedPeakCounter[rowA, colB]++;
                                int indB = iGroupedPeaks[listIndex][k].jPeak;
                                int chargeB = ResultCollectionReSpect[colB].ItemResultDataList[indB].Charge;
                                int priorChargesOfB = previousCharge[colB] - colA;
                                int priorChargesOfC = priorProtectedIndex[colB] - chargeB;
                                int priorFromBtoC = colA - chargeB;

                                // A shared peak counts as consistent when the charge offset
                                // between the two components matches that of the previous shared
                                // pair, or when the two charges differ by at most 1.
                                if (priorChargesOfB == priorChargesOfC || Math.Abs(priorFromBtoC) <= 1)
                                {
                                    previousComponentIndex[colB]++;
                                }

                                previousCharge[colB] = colA;
                                priorProtectedIndex[colB] = chargeB;
                            }
                        }

                        // Groups holding more than one component are recorded as shared, together
                        // with the group index and the charge-state position.
                        if (iComponentsForThisPeak[listIndex].Count > 1)
                        {
                            iSharedPeaksForThisComponent[rowA].Add(listIndex);
                            iSharedPeakIndicesForThisComponent[rowA].Add(j);
                        }
                    }
                }

                for (int colB = 0; colB < ResultCollectionReSpect.Count; colB++)
                {
                    // Another component becomes an adjacent neighbour only when it shares at least
                    // one peak and none of the shared peaks had a consistent charge offset.
                    if (sharedPeakCounter[rowA, colB] >= 1)
                    {
                        if (previousComponentIndex[colB] < 1)
                            adjacentNeighbors[rowA].Add(colB);
                    }
                }
            }

            return adjacentNeighbors;
        }

        /// <summary>
        /// Calculate intensity profile correction score.<br />
        /// ASSUMPTION: there is one charge state per trial mass.
        /// </summary>
        /// <param name="theseChargeStates">Charge states for current deconvolved mass.</param>
        /// <param name="dMaxThisIntensity">Maximum intensity for this deconvolved mass.</param>
        /// <param name="dMaxCorrection">Maximum intensity correction.</param>
        /// <returns>Intensity Profile correction.</returns>
        private double IntensityProfileCorrection(CollectionChargeStates<ItemResultDataReSpect> theseChargeStates, double dMaxThisIntensity, out double dMaxCorrection)
        {
            double corr = 0;
            double nrm = 0;
            dMaxCorrection = 0;
            // Works on triples of consecutive charge states, so fewer than three states add
            // nothing.
            for (int ii = 2; ii < theseChargeStates.Count; ii++)
            {
                double mz0 = theseChargeStates[ii - 2].Mz;
                double i0 = theseChargeStates[ii - 2].Intensity;
                double mz1 = theseChargeStates[ii - 1].Mz;
                double i1 = theseChargeStates[ii - 1].Intensity;
                double mz2 = theseChargeStates[ii].Mz;
                double i2 = theseChargeStates[ii].Intensity;

                // Interpolates the middle intensity linearly from its two outer neighbours at the
                // middle m/z. For example, 100 at m/z 900 and 300 at 1100 give 200 at 1000.
                double ih = i0 + (i2 - i0) * (mz1 - mz0) / (mz2 - mz0);
                double valleyDepth = 0;

                // A middle point below both neighbours is a valley and one above both is a spike.
                // For example, 100, 20, 80 gives a depth of 60 and a penalty of (60/100)² = 0.36.
                if (i1 < Math.Min(i0, i2))
                {
                    valleyDepth = Math.Min(i0, i2) - i1;
                }

                if (i1 > Math.Max(i0, i2))
                {
                    valleyDepth = i1 - Math.Min(i0, i2);
                }

                corr = corr - Math.Pow(valleyDepth / Math.Max(i0, i2), 2);
                // Adds up the middle points' absolute departures from the linear interpolation,
                // relative to the component's strongest intensity.
                nrm = nrm + Math.Abs((i1 - ih) / dMaxThisIntensity);

                if (corr > dMaxCorrection)
                {
                    dMaxCorrection = corr;
                }
            }

            // With fewer than three charge states, or a perfectly linear envelope, nrm stays zero
            // and the log term is skipped.
            if (nrm > 0)
                corr = corr - Math.Log(nrm);

            // The result is -Σ(depth/max)² - ln(nrm), so a smooth envelope earns a bonus. For
            // example, nrm = 0.01 adds about 4.6.
            return corr;
        }
    }
}
