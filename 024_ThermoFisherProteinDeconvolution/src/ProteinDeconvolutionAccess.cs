/*
 * Wraps two deconvolution methods, Xtract and ReSpect, behind one generic front end, where TInput
 * picks the method and TOutput must be its matching result collection. Parameters, input spectra,
 * the retention-time range and the run ID are forwarded to the two helper objects. Deconvolve runs
 * only the helper that matches TInput and copies its results, error code and spectrum into this
 * object. The expected call order is SetParameters, SetInputSpectrum, optionally SpecifyRTRange
 * and SpecifyRunIDString, then Deconvolve and the getters. XIC traces come after that, from
 * SetRawDataObject followed by GenerateXICs, which reads the cached results.
 */
using System;
using System.Collections.Generic;
using ThermoFisher.ProteinDeconvolution.Interface;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.Xtraction;
using ThermoFisher.ProteinDeconvolution.RespectWrappers;

namespace ThermoFisher.ProteinDeconvolution.Access
{
    /// <summary>
    /// ProteinDeconvolutionAccess is the central point of access.
    /// </summary>
    public class ProteinDeconvolutionAccess<TInput, TOutput> : IProteinDeconvolution<TInput, TOutput> where TOutput : class
    {
        /// <summary>
        /// objects
        /// </summary>
        ApplyReSpect _applyReSpect;
        /// <summary>
        /// Both helpers are always created, whatever TInput is, and most setters update both, but
        /// Deconvolve and the getters only use the one that matches TInput.
        /// </summary>
        ApplyXtract _applyXtract;
        /// <summary>
        /// Private copies of the last centroid and profile input. The same objects are handed to
        /// the helpers by reference, so replacing them here also changes what the helpers see.
        /// </summary>
        Spectrum _cCentroidSpectrum;
        Spectrum _cProfileSpectrum;
        /// <summary>
        /// Copied from the active helper after each Deconvolve, and zero again after ResetResults.
        /// GetError treats any nonzero value as an error.
        /// </summary>
        int _iErrorCode;
        string _sErrorString;
        /// <summary>
        /// Has no backing field of its own: it reads and writes the ReSpect helper directly, so it
        /// is only usable once _applyReSpect exists. The constructor sets it after creating the
        /// helpers.
        /// </summary>
        public bool DoUseComponentIntensity
        {
            get { return _applyReSpect.DoUseComponentIntensity; }
            set { _applyReSpect.DoUseComponentIntensity = value; }
        }

        /// <summary>
        /// flags for keeping track of set data, inputs, and results
        /// </summary>
        public bool HaveDeconvolutionParameters { get; private set; }
        /// <summary>
        /// Set by SetInputSpectrum according to the spectrum's IsCentroid flag, and cleared only by
        /// ResetInputSpectra.
        /// </summary>
        public bool HaveInputCentroidSpectrum { get; private set; }  
        public bool HaveInputProfileSpectrum { get; private set; }
        /// <summary>
        /// Becomes true on any successful SetInputSpectrum call, whether the spectrum is centroid
        /// or profile.
        /// </summary>
        public bool HaveUnprocessedInputSpectrum { get; private set; }
        /// <summary>
        /// Fixed in the constructor from TInput, either "Xtract" or "ReSpect". No setter outside
        /// the constructor changes it.
        /// </summary>
        public string MethodName { get; private set; }
        /// <summary>
        /// Mirrors the active helper's flag after Deconvolve, and is false right after a reset or
        /// at the start of a new run.
        /// </summary>
        public bool HaveDeconvolutionResults { get; private set; }

        /// <summary>
        /// inputs for XIC generation
        /// </summary>
        public bool HaveRawDataObject { get; private set; }
        public bool HaveXICTraceDictionary { get; private set; }
        /// <summary>
        /// Stored by reference only. ResetXICGenerator drops the reference but does not dispose it.
        /// </summary>
        IRawData _rawData;
        /// <summary>
        /// These values only take effect in GenerateXICs while _haveRTRange is true; ResetRTRange
        /// sets both back to 0.0.
        /// </summary>
        private double _startRT, _stopRT;
        private bool _haveRTRange;
        /// <summary>
        /// Created once and kept for the object's lifetime, so the m/z tolerance, charge-state
        /// setting and any RT range given to it survive ResetXICGenerator.
        /// </summary>
        CreateXICs _createXICs;

        /// <summary>
        /// results
        /// </summary>
        Spectrum _cDeconvolutedSpectrum;
        /// <summary>
        /// At most one of these two collections is filled after Deconvolve, the one that matches
        /// TInput; the other stays null.
        /// </summary>
        private CollectionGroupResultData<ItemResultDataXtract> _resultCollectionXtract;
        private CollectionGroupResultData<ItemResultDataReSpect> _resultCollectionReSpect;
        /// <summary>
        /// Filled by GenerateXICs(bool) and returned by GetXICTraceDictionary only while
        /// HaveXICTraceDictionary is true.
        /// </summary>
        private Dictionary<string, ComponentXICData> _XICTraceDictionary;

        /// <summary>
        /// variables for Id strings associated with Protein Deconvolution peaks
        /// </summary>
        private string _runIDString;

        /// <summary>
        /// variables for checking types of data supported by the templated methods
        /// </summary>
        private Type _inputType = typeof(TInput);
        /// <summary>
        /// Cached type objects, so every method can branch on the chosen method without reflection
        /// on the generic arguments.
        /// </summary>
        private Type _outputType = typeof(TOutput);
        /// <summary>
        /// Checks that TInput and TOutput fit together. For example,
        /// ProteinDeconvolutionAccess&lt;MethodXtract,
        /// CollectionGroupResultData&lt;ItemResultDataReSpect&gt;&gt; throws here. The pairing
        /// checks only run for the two known input types; any other TInput passes them and is
        /// rejected further down, when MethodName is assigned.
        /// </summary>
        public ProteinDeconvolutionAccess()
        {
            // check that the templated class supports the output type for the methods
            // chosen by the client
            if (_inputType == typeof(MethodXtract) && (_outputType != typeof(CollectionGroupResultData<ItemResultDataXtract>)))
            {
                throw new ArgumentException("ProteinDeconvolutionAccess reports inconsistent parameter and result types.");
            }
            if (_inputType == typeof(MethodReSpect) && (_outputType != typeof(CollectionGroupResultData<ItemResultDataReSpect>)))
            {
                throw new ArgumentException("ProteinDeconvolutionAccess reports inconsistent parameter and result types.");
            }


            // the specific methods that are used to process the data, identify the class they apply
            _applyReSpect = new ApplyReSpect();
            // Created before any flag is set, because DoUseComponentIntensity and later
            // assignments write through to these objects.
            _applyXtract = new ApplyXtract();

            // assign the method name that belongs to the parameter class
            MethodName = "";
            // This is the only place that turns an unknown TInput into an exception, so every
            // constructed instance has TInput equal to MethodXtract or MethodReSpect.
            if (_inputType == typeof(MethodXtract))
            {
                MethodName = "Xtract";
            }
            else if (_inputType == typeof(MethodReSpect))
            {
                MethodName = "ReSpect";
            }
            else
            {
                throw new ArgumentException("ProteinDeconvolutionAccess can't process this method type.");
            }


            // input spectra
            DoUseComponentIntensity = true;
            // Both input slots start empty; SetInputSpectrum has to be called before Deconvolve
            // has anything to work on.
            HaveInputCentroidSpectrum = false;
            HaveInputProfileSpectrum = false;
            HaveUnprocessedInputSpectrum = false;
            _cCentroidSpectrum = null;
            _cProfileSpectrum = null;

            // results
            _iErrorCode = 0;
            _sErrorString = "";
            HaveDeconvolutionResults = false;
            // Starts as an empty Spectrum rather than null, so GetDeconvolutedSpectrum on a fresh
            // instance returns an object with no data.
            _cDeconvolutedSpectrum = new Spectrum();
            _resultCollectionXtract = null;
            _resultCollectionReSpect = null;

            // assign the rt range
            _haveRTRange = false;
            // A zero range is stored but ignored, because _haveRTRange is false until
            // SpecifyRTRange succeeds.
            _startRT = 0.0;
            _stopRT = 0.0;
            _runIDString = "";

            // for XIC generation
            _createXICs = new CreateXICs();
            // No raw data yet: GenerateXICs(bool) returns false until SetRawDataObject receives a
            // non-null object.
            _rawData = null;
            HaveRawDataObject = false;
            _XICTraceDictionary = null;
            HaveXICTraceDictionary = false;

        }
        /// <summary>
        /// SetParameters sets a full method to be applied when used with one of the Run... methods
        /// </summary>
        /// <param name="parametersIn"></param>
        /// <returns></returns>
        public bool SetParameters(TInput parametersIn)
        {
            // check that the methods supported by the templated class, because we will
            // choose the appropriate method accordingly
            if ((_inputType != typeof(MethodXtract)) && (_inputType != typeof(MethodReSpect)))
            {
                // Cannot fail for any constructed instance, because the constructor already
                // rejects other TInput types.
                throw new ArgumentException("ProteinDeconvolutionAccess.SetParameters can't accept this method type");
            }

            bool returnValue = false;
            if (_inputType == typeof(MethodXtract))
            {
                // The as cast yields null when parametersIn is null. In that case the method
                // returns false before touching HaveDeconvolutionParameters, so an earlier
                // successful set stays flagged.
                MethodXtract mXtract = parametersIn as MethodXtract;
                if (null == mXtract)
                {
                    return false;
                }
                // Only the matching helper receives parameters. The other helper keeps whatever it
                // had, which is usually nothing.
                returnValue = _applyXtract.SetXtractParameters(mXtract);
            }
            else if (_inputType == typeof(MethodReSpect))
            {
                MethodReSpect mReSpect = parametersIn as MethodReSpect;
                if (null == mReSpect)
                {
                    return false;
                }
                returnValue = _applyReSpect.SetReSpectParameters(mReSpect);
            }
            // The flag follows the helper's answer, so a rejected set clears it even when an
            // earlier parameter set was accepted.
            HaveDeconvolutionParameters = returnValue;
            return returnValue;
        }
        /// <summary>
        /// ResetParameters removes any currently existing parameter set and clears
        /// </summary>
        /// <returns></returns>
        public bool ResetParameters()
        {
            // Captured before the reset, so the caller learns whether parameters existed. Both
            // helpers are reset regardless of TInput.
            bool hasParameters = HaveDeconvolutionParameters;
            _applyReSpect.ResetParameters();
            _applyXtract.ResetParameters();
            HaveDeconvolutionParameters = false;
            return hasParameters;
        }

        /// <summary>
        /// SetInputSpectrum applies either the centroid Spectrum or the profile Spectrum
        /// </summary>
        /// <param name="spectrumIn"></param>
        /// <returns></returns>
        public bool SetInputSpectrum(Spectrum spectrumIn)
        {
            // An empty spectrum is refused without changing any stored input or flag.
            if (spectrumIn.Position.Count <= 0)
            {
                return false;
            }
            // Every other per-peak list is checked against this count.
            Int32 iNumPeaks = spectrumIn.Position.Count;


            // all the data, especially if existing, are of the correct length
            if (spectrumIn.Intensity.Count != iNumPeaks)
            {
                // For example, 5 positions with 4 intensities throws instead of returning false.
                throw new Exception("Position and intensity lists have inconsistent lengths."); 
            }
            // Resolution, Noise and Baseline are optional as a group, and are checked only when
            // Resolution is present and non-empty. For example, with 5 peaks, 5 resolutions and 4
            // noise values, this throws.
            if ((null != spectrumIn.Resolution) && (spectrumIn.Resolution.Count > 0))
            {
                if ((spectrumIn.Resolution.Count != iNumPeaks) || (spectrumIn.Noise.Count != iNumPeaks) || (spectrumIn.Baseline.Count != iNumPeaks))
                {
                    throw new Exception("Resolution, Noise, or Baseline lists have inconsistent lengths.");
                }
            }


            // create and fill a helper data structure
            if (true == spectrumIn.IsCentroid)
            {
                // Builds a fresh Spectrum with new lists, so later edits to the caller's lists do
                // not change the stored input.
                _cCentroidSpectrum = new Spectrum()
                {
                    Position = new List<double>(),
                    Intensity = new List<double>(),
                };
                _cCentroidSpectrum.Position.AddRange(spectrumIn.Position);
                _cCentroidSpectrum.Intensity.AddRange(spectrumIn.Intensity);
                if (null != spectrumIn.Resolution)
                {
                    _cCentroidSpectrum.Resolution = new List<double>();
                    _cCentroidSpectrum.Noise = new List<double>();
                    _cCentroidSpectrum.Baseline = new List<double>();
                    _cCentroidSpectrum.Resolution.AddRange(spectrumIn.Resolution);
                    _cCentroidSpectrum.Noise.AddRange(spectrumIn.Noise);
                    _cCentroidSpectrum.Baseline.AddRange(spectrumIn.Baseline);
                }
                HaveInputCentroidSpectrum = true;
                // The centroid spectrum is handed only to Xtract. The profile spectrum below goes
                // to both helpers.
                _applyXtract.CentroidSpectrum = _cCentroidSpectrum;
                _applyXtract.HaveInputCentroidSpectrum = true;
            }
            else
            {
                // The profile copy keeps only positions and intensities; any Resolution, Noise or
                // Baseline lists on the input are not carried over.
                _cProfileSpectrum = new Spectrum()
                {
                    Position = new List<double>(),
                    Intensity = new List<double>(),
                };
                _cProfileSpectrum.Position.AddRange(spectrumIn.Position);
                _cProfileSpectrum.Intensity.AddRange(spectrumIn.Intensity);
                HaveInputProfileSpectrum = true;
                _applyReSpect.ProfileSpectrum = _cProfileSpectrum;
                _applyReSpect.HaveInputProfileSpectrum = true;
                _applyXtract.ProfileSpectrum = _cProfileSpectrum;
                _applyXtract.HaveInputProfileSpectrum = true;
            }

            // all
            HaveUnprocessedInputSpectrum = true;
            // Both helpers are flagged, whichever slot was filled, so each sees that new input is
            // waiting.
            _applyReSpect.HaveUnprocessedInputSpectrum = true;
            _applyXtract.HaveUnprocessedInputSpectrum = true;
            return true;
        }
        public bool ResetInputSpectra()
        {
            // True only when both a centroid and a profile spectrum were set. Only flags are
            // cleared: the stored spectrum objects stay referenced here and in the helpers until
            // the next SetInputSpectrum.
            bool haveSpectra = HaveInputCentroidSpectrum && HaveInputProfileSpectrum;
            HaveInputCentroidSpectrum = false;
            HaveInputProfileSpectrum = false;
            HaveUnprocessedInputSpectrum = false;
            // also reSpect and Xtract
            _applyReSpect.HaveInputProfileSpectrum = false;
            _applyReSpect.HaveUnprocessedInputSpectrum = false;
            _applyXtract.HaveInputCentroidSpectrum = false;
            _applyXtract.HaveInputProfileSpectrum = false;
            _applyXtract.HaveUnprocessedInputSpectrum = false;
            return haveSpectra;
        }
        /// <summary>
        /// Stores the range here and pushes it to both helpers. Retention times are passed through
        /// without unit conversion.
        /// </summary>
        public bool SpecifyRTRange(double startRT, double stopRT)
        {
            // check validity
            if (startRT > stopRT)
            {
                // An equal start and stop is allowed: (5.0, 5.0) is accepted, while (6.0, 5.0)
                // returns false and leaves any earlier range in place.
                return false; 
            }
            // all OK
            _startRT = startRT;
            _stopRT = stopRT;

            // all
            _applyReSpect.StartRT = _startRT;
            _applyReSpect.StopRT = _stopRT;
            _applyXtract.StartRT = _startRT;
            _applyXtract.StopRT = _stopRT;
            // This flag decides whether GenerateXICs passes the range on to the XIC generator.
            _haveRTRange = true;
            return true;
        }
        public bool ResetRTRange()
        {
            _startRT = 0.0;
            _stopRT = 0.0;
            // all
            _applyReSpect.StartRT = _startRT;
            _applyReSpect.StopRT = _stopRT;
            _applyXtract.StartRT = _startRT;
            _applyXtract.StopRT = _stopRT;
            // After this call GenerateXICs ignores its doRestrictRTRange argument. However, a
            // range already given to _createXICs stays stored in that object.
            _haveRTRange = false;
            return true;
        }
        public bool SpecifyRunIDString(string runIDStringIn)
        {
            // Stored without any check, including null, and forwarded to both helpers.
            _runIDString = runIDStringIn;
            _applyReSpect.RunIDString = _runIDString;
            _applyXtract.RunIDString = _runIDString;

            return true;
        }
        public bool Deconvolve()
        {
            // Becomes true when a method was run, not when it succeeded. Callers check
            // HaveDeconvolutionResults or GetError for the outcome.
            bool haveRunResult = false;
            // all
            _iErrorCode = 0;
            _sErrorString = "";
            // Earlier results are cleared first, so a failed run never leaves results from a
            // previous run visible.
            HaveDeconvolutionResults = false;
            _cDeconvolutedSpectrum = new Spectrum();
            _resultCollectionXtract = null;
            _resultCollectionReSpect = null;

            // run Xtract
            if (  _inputType == typeof(MethodXtract))
            {
                // The run's outcome is read from the helper's properties afterward rather than
                // from a return value.
                _applyXtract.RunXtract();

                // results
                _resultCollectionXtract = _applyXtract.ResultCollectionXtract;
                _cDeconvolutedSpectrum = _applyXtract.DeconvolutedSpectrum;

                HaveDeconvolutionResults = _applyXtract.HaveDeconvolutionResults;
                _iErrorCode = _applyXtract.ErrorCode;
                _sErrorString = _applyXtract.ErrorString;
                // Set even when the helper reports an error or no results.
                haveRunResult = true;
            }

            // run ReSpect
            else if (_inputType == typeof(MethodReSpect))
            {
                _applyReSpect.RunReSpect();

                // results
                _resultCollectionReSpect = _applyReSpect.ResultCollectionReSpect;
                _cDeconvolutedSpectrum = _applyReSpect.DeconvolutedSpectrum;
                HaveDeconvolutionResults = _applyReSpect.HaveDeconvolutionResults;
                _iErrorCode = _applyReSpect.ErrorCode;
                _sErrorString = _applyReSpect.ErrorString;
                haveRunResult = true;
           }
            // With the constructor's checks, one of the two branches always runs, so this returns
            // true for every instance.
            return haveRunResult;
        }
        public bool GetError(out Int32 iErrorCodeOut, out string sErrorStringOut)
        {
            iErrorCodeOut = _iErrorCode;
            sErrorStringOut = _sErrorString;

            // Returns true when an error is present; the out values are filled either way, with 0
            // and "" after a clean run.
            return (_iErrorCode != 0);
        }
        public Spectrum GetDeconvolutedSpectrum()
        {
            // Returns the spectrum cached by the last Deconvolve or ApplyScoreThreshold. After
            // ResetResults it is an empty Spectrum, not null.
            if ((_inputType == typeof(MethodXtract)) || (_inputType == typeof(MethodReSpect)))
            {
                return _cDeconvolutedSpectrum;
            }
            _cDeconvolutedSpectrum = new Spectrum();
            _cDeconvolutedSpectrum = _cProfileSpectrum;
            return _cDeconvolutedSpectrum;
        }

        public TOutput GetDeconvolutionResults()
        {
            // check that the client asked for a type in the interface
            if ((_outputType != typeof(CollectionGroupResultData<ItemResultDataXtract>)) &&
                (_outputType != typeof(CollectionGroupResultData<ItemResultDataReSpect>)))
            {
                throw new ArgumentException("GetDeconvoluteResults can't accept this type");
            }

            // extract the correct results and handle it
            if (_outputType == typeof(CollectionGroupResultData<ItemResultDataXtract>))
            {
                // Returns null before the first Deconvolve or after ResetResults, because the
                // cached collection is null then.
                return _resultCollectionXtract as TOutput; 
            }
            else if (_outputType == typeof(CollectionGroupResultData<ItemResultDataReSpect>))
            {
                return _resultCollectionReSpect as TOutput; 
            }
            throw new Exception("GetDeconvolutionResults doesn't support this method.");
        }
        public bool ResetResults()
        {
            // Clears the helpers' own results as well as the copies held here, so neither can
            // return outdated data afterward.
            _applyXtract.ResetResults();
            _applyReSpect.ResetResults();
            // Read before clearing, so the caller learns whether results existed.
            bool havegResults = HaveDeconvolutionResults;
            _iErrorCode = 0;
            _sErrorString = "";
            HaveDeconvolutionResults = false;
            _cDeconvolutedSpectrum = new Spectrum();
            _resultCollectionXtract = null;
            _resultCollectionReSpect = null;
            return havegResults;
        }
        /// <summary>
        /// SetRawDataObject sets up a Raw object for use in extracting XIC traces
        /// </summary>
        /// <param name="rawDataIn"></param>
        /// <returns></returns>
        public bool SetRawDataObject(IRawData rawDataIn)
        {
            // A null argument is refused and leaves any earlier raw-data object in place.
            if (null == rawDataIn)
            {
                return false;
            }
            _rawData = rawDataIn;
            HaveRawDataObject = true;
            return true;
        }
        public bool SetXICMzTolerance(double mzToleranceIn)
        {
            // Stored inside the XIC generator, where it persists across ResetXICGenerator. It does
            // not affect GenerateXICs(bool), which passes its own tolerance of 0.0.
            return _createXICs.SetMzTolerance(mzToleranceIn);
        }
        public bool ResetXICGenerator()
        {
            // Clears only raw data and cached traces. Parameters, spectra, results and the RT
            // range are untouched.
            bool haveXICs = HaveXICTraceDictionary;

            // all objects
            _rawData = null;
            HaveRawDataObject = false;
            HaveXICTraceDictionary = false;
            _XICTraceDictionary = null;

            return haveXICs;
        }
        public bool SetDoChargeStateTraces(bool doChargeStateTracesIn)
        {
            // Forwarded to the XIC generator, where it persists across ResetXICGenerator.
            return _createXICs.SetDoChargeStateTraces(doChargeStateTracesIn);
        }
        public bool GenerateXICs(bool doRestrictRTRange)
        {
            // all
            HaveXICTraceDictionary = false;


            // The trace flag is cleared first, so a refused call also makes GetXICTraceDictionary
            // return null.
            if (false == HaveRawDataObject)
            {
                return false;
            }

            // map from Access class control to xic control
            bool currentDoRestrictRTRange = _createXICs.DoRestrictRTRange;
            // The caller's doRestrictRTRange only counts when a range was specified. For example,
            // with no range set, passing true leaves the generator's own setting as it was.
            if (_haveRTRange == true)
            {
                // The range given here stays in _createXICs after the call. Only DoRestrictRTRange
                // is put back on every exit path.
                _createXICs.SpecifyRTRange(_startRT, _stopRT);
                _createXICs.DoRestrictRTRange = doRestrictRTRange;
            }
            if (_inputType == typeof(MethodXtract))
            {
                // Tests the helper's flag rather than this class's HaveDeconvolutionResults. Both
                // are copied from the same source in Deconvolve.
                if (!_applyXtract.HaveDeconvolutionResults)
                {
                    // Restores the saved setting before the early exit, so a refused call leaves
                    // the generator as it found it.
                    _createXICs.DoRestrictRTRange = currentDoRestrictRTRange;
                    return false;
                }
                // Uses the collection cached here, so for ReSpect a collection refreshed by
                // ApplyScoreThreshold is the one traced.
                _XICTraceDictionary = _createXICs.PrepareXICs(_rawData, _resultCollectionXtract, 0.0);

                // A null result from the generator leaves the flag false, and
                // GetXICTraceDictionary then returns null.
                HaveXICTraceDictionary = ((null == _XICTraceDictionary) ? false : true);
            }
            else if (_inputType == typeof(MethodReSpect))
            {
                if (!_applyReSpect.HaveDeconvolutionResults)
                {
                    _createXICs.DoRestrictRTRange = currentDoRestrictRTRange;
                    return false;
                }
                _XICTraceDictionary = _createXICs.PrepareXICs(_rawData, _resultCollectionReSpect, 0.0);

                HaveXICTraceDictionary = ((null == _XICTraceDictionary) ? false : true);
            }
            // Puts the generator's restriction flag back, so doRestrictRTRange applies to this
            // call only.
            _createXICs.DoRestrictRTRange = currentDoRestrictRTRange;
            return (HaveXICTraceDictionary);
        }
        public Dictionary<string, ComponentXICData> GetXICTraceDictionary()
        {
            // Guards against handing out a dictionary from before the last reset or failed
            // generation.
            if (!HaveXICTraceDictionary)
            {
                return null;
            }
            return _XICTraceDictionary;
        }


        /// <summary>
        /// the basic XIC generation, for reuse
        /// </summary>
        /// <param name="rawDataIn"></param>
        /// <param name="resultCollectionIn"></param>
        /// <param name="mzToleranceIn"></param>
        /// <returns></returns>
        public Dictionary<string, ComponentXICData> PrepareXICs(IRawData rawDataIn, TOutput resultCollectionIn, double mzToleranceIn)
        {
            // Stateless variant: it uses the given raw data and results and neither reads nor
            // writes the cached dictionary or flags. The tolerance argument is passed on as given.
            if (_inputType == typeof(MethodXtract))
            {
                CollectionGroupResultData<ItemResultDataXtract> xtractResultCollection = resultCollectionIn as CollectionGroupResultData<ItemResultDataXtract>;
                // A collection of the wrong item type fails the as cast, and the method returns
                // null instead of throwing.
                if (null == xtractResultCollection)
                {
                    return null;
                }
                return _createXICs.PrepareXICs(rawDataIn, xtractResultCollection, mzToleranceIn);
            }
            else if (_inputType == typeof(MethodReSpect))
            {
                CollectionGroupResultData<ItemResultDataReSpect> reSpectResultCollection = resultCollectionIn as CollectionGroupResultData<ItemResultDataReSpect>;
                if (null == reSpectResultCollection)
                {
                    return null;
                }
                return _createXICs.PrepareXICs(rawDataIn, reSpectResultCollection, mzToleranceIn);
            }
            // Given the constructor's checks, no instance reaches this throw.
            throw new ArgumentException("ProteinDeconvolutionAccess.ProcessXICs can't accept this method type");
        }
        /// <summary>
        /// When a specific component list is used, make separate XICs, for example,
        /// </summary>
        /// <param name="rawDataIn"></param>
        /// <param name="resultCollectionXtractIn"></param>
        /// <param name="mzToleranceIn"></param>
        /// <returns></returns>
        public Dictionary<string, ComponentXICData> GenerateXICs(IRawData rawDataIn, CollectionGroupResultData<ItemResultDataXtract> resultCollectionXtractIn, double mzToleranceIn)
        {
            // Typed overload that calls the generator directly, without the TInput check, the
            // RT-range mapping or any cached state.
            return _createXICs.PrepareXICs(rawDataIn, resultCollectionXtractIn, mzToleranceIn);
        }
        /// <summary>
        /// When a specific component list is used, make separate XICs, for example,
        /// </summary>
        /// <param name="rawDataIn"></param>
        /// <param name="resultCollectionReSpectIn"></param>
        /// <param name="mzToleranceIn"></param>
        /// <returns></returns>
        public Dictionary<string, ComponentXICData> GenerateXICs(IRawData rawDataIn, CollectionGroupResultData<ItemResultDataReSpect> resultCollectionReSpectIn, double mzToleranceIn)
        {
            // Same as the Xtract overload: nothing is cached here, so GetXICTraceDictionary does
            // not return this result.
            return _createXICs.PrepareXICs(rawDataIn, resultCollectionReSpectIn, mzToleranceIn);
        }

        public bool ApplyScoreThreshold(double scoreThreshold, bool doApplyThreshold)
        {
            // Only meaningful for ReSpect; an Xtract instance returns false and changes nothing.
            if (_inputType != typeof(MethodReSpect))
            {
                return false;
            }
            // Rebuilds the helper's component list from its stored deconvolution data, using
            // scoreThreshold when doApplyThreshold is true.
            _applyReSpect.GenerateComponentList(scoreThreshold, doApplyThreshold);

            // avoid useless adduct extraction
            if (_applyReSpect.MethodReSpect.IncludeAdductWithOutputMass)
            {
                // Runs only when the ReSpect parameters ask for the adduct to be included with the
                // output mass.
                _applyReSpect.AddAdductMass();

            }
            // update results
            _resultCollectionReSpect = _applyReSpect.ResultCollectionReSpect;
            // Refreshes the cached collection and spectrum so later getters and GenerateXICs see
            // the thresholded list. HaveDeconvolutionResults and the error fields keep their
            // values from Deconvolve.
            _cDeconvolutedSpectrum = _applyReSpect.DeconvolutedSpectrum;
            return true;
        }

        /// <summary>
        /// Hands out the helper's underlying engine object. TMethod must be Xtractor for Xtract
        /// instances and RespectWrapper for ReSpect instances; any other combination throws.
        /// </summary>
        public TMethod GetDeconvolutionMethod<TMethod>() where TMethod : class
        {
            // check that the client asked for a type in the implementation
            if ((typeof(TMethod) != typeof(Xtractor)) &&
                (typeof(TMethod) != typeof(RespectWrapper)))
            {
                // Rejects any type other than the two engine types before checking that it matches
                // the method.
                throw new ArgumentException("ProteinDeconvolutionAccess.GetDeconvolutionMethod can't accept this type.");
            }

            // check that the client asked for the expected method type
            if ((_inputType == typeof(MethodXtract)) && (typeof(TMethod) != typeof(Xtractor)))
            {
                // For example, asking an Xtract instance for RespectWrapper throws here instead of
                // returning null.
                throw new Exception("ProteinDeconvolutionAccess.GetDeconvolutionMethod reports type is inconsistent with method.");
            }
            if ((_inputType == typeof(MethodReSpect)) && (typeof(TMethod) != typeof(RespectWrapper)))
            {
                throw new Exception("ProteinDeconvolutionAccess.GetDeconvolutionMethod reports type is inconsistent with method.");
            }

            // return the correct kind of method with its updated parameters
            if (_inputType == typeof(MethodXtract))
            {
                // The engine object is read straight from the helper's field; this method throws
                // if the helper holds none at the moment.
                if (null == _applyXtract._xtractor)
                {
                    throw new Exception("ProteinDeconvolutionAccess.GetDeconvolutionMethod reports missing Xtractor object.");
                }
                // Returns the helper's own instance rather than a copy, so changes made through it
                // affect later runs.
                return _applyXtract._xtractor as TMethod;
            }
            else if (_inputType == typeof(MethodReSpect))
            {
                if (null == _applyReSpect._respectWrapper)
                {
                    throw new Exception("ProteinDeconvolutionAccess.GetDeconvolutionMethod reports missing ReSpect object.");
                }
                return _applyReSpect._respectWrapper as TMethod;
            }
            return default(TMethod); // null is the default value
        }

    }
}
