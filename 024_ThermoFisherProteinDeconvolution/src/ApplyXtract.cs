using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ThermoFisher.CommonCore.Averagine;
using ThermoFisher.CommonCore.Basics;
using ThermoFisher.CommonCore.XtractResult;
using ThermoFisher.CommonCore.Xtraction;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoFisher.ProteinDeconvolution.Access
{
    /// <summary>
    /// Controls the execution of Xtract and the presentation of the results
    /// </summary>
    public class ApplyXtract
    {
        #region Data Storage
        
        /// <summary>
        /// Engine instance built by SetXtractParameters; null until parameters are set and cleared
        /// again by every reset, so RunXtract checks it before use.
        /// </summary>
        internal Xtractor _xtractor; 
        /// <summary>
        /// This initializer is overwritten with null by the constructor, so a usable attribute set
        /// exists only after SetXtractParameters.
        /// </summary>
        XtractAttribute _xtractAttribute = new XtractAttribute();

        /// <summary>
        /// Settings last passed to SetXtractParameters; GenerateResultCollectionXtract reads its
        /// thresholds and adduct flag, so results can only be generated after parameters are set.
        /// </summary>
        MethodXtract _methodXtract;

        /// <summary>
        /// Raw engine results from the last run; GenerateResultCollectionXtract and
        /// GenerateIsotopeProfilesXtract both read from it.
        /// </summary>
        ResultData _xtractResults;

        /// <summary>
        /// Indicates if distribution parameters have been supplied
        /// </summary>
        public bool HaveDeconvolutionParameters { get; private set; }

        /// <summary>
        /// Indicates if centroid spectrum data has been supplied
        /// </summary>
        public bool HaveInputCentroidSpectrum { get; internal set; }

        /// <summary>
        /// Indicates if profile spectrum data has been supplied
        /// </summary>
        public bool HaveInputProfileSpectrum { get; internal set; }

        /// <summary>
        /// Indicates if unprocessed data is available in the input spectra
        /// </summary>
        public bool HaveUnprocessedInputSpectrum { get; internal set; }

        /// <summary>
        /// Indicates if results are available
        /// </summary>
        public bool HaveDeconvolutionResults { get; private set; }

        /// <summary>
        /// The spectrum used if centroided data is to be processed.  
        /// May also be supplied for the quick scoring mode.
        /// </summary>     
        public Spectrum CentroidSpectrum { get; set; }

        /// <summary>
        /// The spectrum used if input profile data is to be processed
        /// </summary>   
        public Spectrum ProfileSpectrum { get; set; }


        // may not need to assign from deconvolution execute page
        internal string RunIDString { get; set; }
        /// <summary>
        /// Copied onto every result group as its retention time range; these values are not read by
        /// the engine.
        /// </summary>
        internal double StartRT { get; set; }
        internal double StopRT { get; set; }

        /// <summary>
        /// Filtered and sorted result groups, rebuilt on every run; null until a run has finished.
        /// </summary>
        internal CollectionGroupResultData<ItemResultDataXtract> ResultCollectionXtract { get; private set; }

        /// <summary>
        /// Code indicating the nature of an error that has oocured
        /// </summary>
        internal int ErrorCode { get; set; }

        /// <summary>
        /// A string containing a description of an error that has occurred
        /// </summary>
        internal string ErrorString { get; set; }

        /// <summary>
        /// The deconvolved spectrum extracted from the data
        /// </summary>
        internal Spectrum DeconvolutedSpectrum { get; set; }

        #endregion //Data Storage

        /// <summary>
        /// Constructor for the ApplyXtract object
        /// </summary>
        public ApplyXtract()
        {
            //Reset all data to default values
            HaveDeconvolutionParameters = false;
            // The constructor and ResetXtract set the same fields to the same values, so a field
            // added to one must be added to the other.
            _methodXtract = null;
            _xtractAttribute = null;
            _xtractor = null;

            HaveInputCentroidSpectrum = false;
            HaveInputProfileSpectrum = false;
            HaveUnprocessedInputSpectrum = false;

            CentroidSpectrum = null;

            ProfileSpectrum = null;

            RunIDString = "";
            StartRT = 0.0;
            StopRT = 0.0;

            ErrorCode = 0;
            ErrorString = "";

            HaveDeconvolutionResults = false;
            DeconvolutedSpectrum = new Spectrum();
            _xtractResults = null;
            ResultCollectionXtract = null;
        }

        /// <summary>
        /// Resets the ApplyXtract to the default values.
        /// </summary>
        public void ResetXtract()
        {
            //Reset all data to default values
            HaveDeconvolutionParameters = false;
            _methodXtract = null;
            _xtractAttribute = null;
            _xtractor = null;

            HaveInputCentroidSpectrum = false;
            HaveInputProfileSpectrum = false;
            HaveUnprocessedInputSpectrum = false;

            CentroidSpectrum = null;

            ProfileSpectrum = null;

            RunIDString = "";
            StartRT = 0.0;
            StopRT = 0.0;

            ErrorCode = 0;
            ErrorString = "";

            HaveDeconvolutionResults = false;
            DeconvolutedSpectrum = new Spectrum();
            _xtractResults = null;
            ResultCollectionXtract = null;
        }

        /// <summary>
        /// Resets all the control parameters to their default values
        /// </summary>
        /// <returns>A value indicating whether there were parameters 
        /// in place before the reset.</returns>
        public bool ResetParameters()
        {
            // The flag is captured before clearing so the caller learns whether anything was
            // discarded.
            bool bResult = HaveDeconvolutionParameters;

            // Clearing the engine together with the method ensures RunXtract cannot run with
            // parameters that have been reset.
            _methodXtract = null;
            _xtractor = null;
            _xtractAttribute = null;
            HaveDeconvolutionParameters = false;

            return (bResult);
        }

        /// <summary>
        /// Resets the results to default values
        /// </summary>
        /// <returns>A value indicating whether or not there were results in place before the reset</returns>
        internal bool ResetResults()
        {
            // The previous state is captured before clearing, so the return value reports whether
            // results existed.
            bool bResult = HaveDeconvolutionResults;

            // Only results and error state are cleared; parameters and input spectra are kept so
            // the same input can be run again.
            ErrorCode = 0;
            ErrorString = "";

            DeconvolutedSpectrum = new Spectrum();
            _xtractResults = null;
            ResultCollectionXtract = null;

            HaveDeconvolutionResults = false;

            return (bResult);
        }

        #region Xtract (deconvolution and presentation of the results)


        /// <summary>
        /// Used to set up the deconvolution parameters used by Xtract.  These may be set up directly
        /// by a DataStructure.XtractAttributes object or through the respect page menu.
        /// </summary>
        /// <param name="methodXtractIn"> The parameters to set up Xtract </param>
        /// <returns>A flag indicating whether or not setting up the parameters was successful</returns>
        internal bool SetXtractParameters(MethodXtract methodXtractIn)
        {
            // The reference is kept because filtering thresholds, the minimum charge count and the
            // adduct output flag are read later when results are collected.
            _methodXtract = methodXtractIn;

            // MaxDeviation is the complement of the fit factor, so a FitFactor of 80 allows a
            // deviation of 20. Convert.ToInt32 rounds a fractional factor to the nearest integer.
            _xtractAttribute = new XtractAttribute
            {
                //digestion and chemical modification factors don't apply to small molecules and may do odd things
                AddRemainderAfterwards = _methodXtract.AddRemainderAfterwards,
                AveragineTableName = _methodXtract.CustomDistributionTbl,
                ConsiderOverlaps = _methodXtract.ConsiderOverlaps,
                EndCharge = _methodXtract.ChargeHigh,
                EndMass = _methodXtract.InputMzHigh,
                ExpectedIntensityError = _methodXtract.ExpectedIntensityErr,
                IsNegativeIon = _methodXtract.IsNegativeIon,
                LowDeviationFirst = _methodXtract.LowDeviationFirst,
                MaxDeviation = 100 - Convert.ToInt32(_methodXtract.FitFactor),
                OptionalSets = _methodXtract.OptionalSets,
                RemainderThreshold = _methodXtract.RemainderThreshold,
                ResolutionAt400 = _methodXtract.MassResolution,
                StartCharge = _methodXtract.ChargeLow,
                StartMass = _methodXtract.InputMzLow,
                ThresholdLowestIntensity = _methodXtract.MinIntensity,
                ThresholdSN = _methodXtract.ThresholdSN,
                TryCharges = _methodXtract.TryCharges
              }; 

           

            // Disabling the custom table clears the name, so the engine falls back to its built-in
            // averagine distribution whatever file is named.
            if(!_methodXtract.UseCustomDistributionTbl)
            {
                _xtractAttribute.AveragineTableName = "";
            }

            //throw error and display error message
            if(_xtractAttribute.StartMass > _xtractAttribute.EndMass)
            {
                // The error fields are set before throwing so a caller that catches the exception
                // can still read the cause.
                ErrorCode = 1;
                ErrorString = "Xtract start and end mass out of order.";
                throw new Exception("Xtract start and end mass out of order.");
            }

            if(_xtractAttribute.StartCharge > _xtractAttribute.EndCharge)
            {
                ErrorCode = 1;
                ErrorString = "Xtract start and end charge out of order.";
                throw new Exception("Xtract start and end charge out of order..");
            }

            // Reset before the switch so that only the Custom carrier enables a custom adduct
            // mass.
            _xtractAttribute.UseCustomAdductMass = false;
           
            // Unrecognised carrier names fall back to H with no warning.
            switch(_methodXtract.ChargeCarrier)
            {
                case "H":
                {
                    _xtractAttribute.AdductElement = Formula.AdductElement.H;
                    break;
                }
                case "K":
                {
                    _xtractAttribute.AdductElement = Formula.AdductElement.K;
                    break;
                }
                case "Na":
                {
                    _xtractAttribute.AdductElement = Formula.AdductElement.Na;
                    break;
                }
                // A custom carrier keeps H as its element, and the custom mass flag is what
                // selects the supplied adduct mass.
                case "Custom":
                {
                    _xtractAttribute.AdductElement = Formula.AdductElement.H;
                    _xtractAttribute.UseCustomAdductMass = true;
                    _xtractAttribute.CustomAdductMass = _methodXtract.AdductMass;
                    break;
                }
                default:
                {
                    _xtractAttribute.AdductElement = Formula.AdductElement.H;
                    break;
                }
            }

            // Unrecognised analyzer names are treated as Orbitrap.
            switch(_methodXtract.AnalyzerType)
            {
                case "AnalyzerFT":
                {
                    _xtractAttribute.ResolutionDistribution = ResolutionDistribution.FTDistribution;
                    break;
                }
                case "AnalyzerOT":
                {
                    _xtractAttribute.ResolutionDistribution = ResolutionDistribution.OrbitrapDistribution;
                    break;
                }
                case "AnalyzerQuad":
                {
                    _xtractAttribute.ResolutionDistribution = ResolutionDistribution.QuadDistribution;
                    break;
                }
                case "AnalyzerSector":
                {
                    _xtractAttribute.ResolutionDistribution = ResolutionDistribution.SectorDistribution;
                    break;
                }
                default:
                {
                   _xtractAttribute.ResolutionDistribution = ResolutionDistribution.OrbitrapDistribution;
                    break;
                }
            }


            // Any style other than Nucleotide is treated as Peptide.
            switch(_methodXtract.SubstitutionStyle)
            {
                case "Nucleotide":
                {
                    _xtractAttribute.SubstitutionStyle = SubstitutionType.Nucleotide;
                    break;
                }
                case "Peptide":
                {
                    _xtractAttribute.SubstitutionStyle = SubstitutionType.Peptide;
                    break;
                }
                default:
                {
                    _xtractAttribute.SubstitutionStyle = SubstitutionType.Peptide;
                    break;
                }
            }


           // A new engine is created on every call, so results held by an earlier engine instance
           // are not carried over.
           _xtractor = new Xtractor
            {
                Attributes = _xtractAttribute,
                EnableDoEvents = _methodXtract.EnableDoEvents
           };

           // An empty name or a path to a file that does not exist both end up as an empty string,
           // so a missing file never reaches the engine.
           if(!File.Exists(_xtractor.Attributes.AveragineTableName))
           {
               _xtractor.Attributes.AveragineTableName = String.Empty;
           }
           
           // This is set only after every check has passed; the exceptions above leave the flag
           // unchanged.
           HaveDeconvolutionParameters = true;

           return (HaveDeconvolutionParameters);
        }

        /// <summary>
        /// Does the actual execution of Xtract.
        /// </summary>
        internal void RunXtract()
        {
            //output (result) spectrum precision 0 would be good for mass no decimal point, 
            //top down will have integer positions.
            try
            {
                // These checks throw inside the try, so the catch below rewrites ErrorCode to 3
                // and the message gains a prefix.
                if(!HaveDeconvolutionParameters)
                {
                    ErrorCode = 1;
                    ErrorString = "No control parameters were supplied for Xtract.";
                    throw new Exception("No control parameters were supplied for Xtract.");
                }

                if(_xtractor == null)
                {
                    ErrorCode = 1;
                    ErrorString = "The Xtract object was missing.";
                    throw new Exception("The Xtract object was missing.");
                }

                // A centroid spectrum is required; a profile spectrum is optional.
                if(!HaveInputCentroidSpectrum)
                {
                    ErrorCode = 2;
                    ErrorString = "Missing data: No centroid spectrum was supplied for Xtract.";
                    throw new Exception("No centroid spectrum was supplied for Xtract.");
                }

                // The extended five-value format is used only when resolution, noise and baseline
                // are all present and non-empty. These lists are assumed to be at least as long as
                // Position.
                SpectrumContentType spectrumContentType;
                ArrayList inputCentroidSpectrum = new ArrayList();
                if((CentroidSpectrum.Resolution == null) || (CentroidSpectrum.Resolution.Count <= 0) ||
                   (CentroidSpectrum.Noise == null) || (CentroidSpectrum.Noise.Count <= 0) ||
                   (CentroidSpectrum.Baseline == null) || (CentroidSpectrum.Baseline.Count <= 0))
                {
                    // Each point is an array of mass and intensity.
                    spectrumContentType = SpectrumContentType.CentroidedSpectrum;
                    int nSize = CentroidSpectrum.Position.Count;
                    for(int i = 0; i < nSize; ++i)
                    {
                        double[] ptY = new double[2];
                        ptY[0] = (CentroidSpectrum.Position[i]);
                        ptY[1] = (CentroidSpectrum.Intensity[i]);
                        inputCentroidSpectrum.Add(ptY);
                    }
                }
                else
                {
                    // Each point is an array of mass, intensity, resolution, noise and baseline,
                    // in the order the engine reads it.
                    spectrumContentType = SpectrumContentType.Spectrum;
                    int nSize = CentroidSpectrum.Position.Count;
                    for(int i = 0; i < nSize; ++i)
                    {
                        double[] ptY = new double[5];
                        ptY[0] = (CentroidSpectrum.Position[i]);
                        ptY[1] = (CentroidSpectrum.Intensity[i]);
                        ptY[2] = (CentroidSpectrum.Resolution[i]);
                        ptY[3] = (CentroidSpectrum.Noise[i]);
                        ptY[4] = (CentroidSpectrum.Baseline[i]);
                        inputCentroidSpectrum.Add(ptY);
                    }
                }
                // The content type must match the point width built above.
                _xtractor.SetCentroidSpectrum(inputCentroidSpectrum, spectrumContentType);

                // The profile list is built here, but only the centroid list is handed to the
                // engine.
                ArrayList inputProfileSpectrum = new ArrayList();
                if(HaveInputProfileSpectrum)
                {
                    if((ProfileSpectrum.Resolution == null) || (ProfileSpectrum.Resolution.Count <= 0) ||
                       (ProfileSpectrum.Noise == null) || (ProfileSpectrum.Noise.Count <= 0) ||
                       (ProfileSpectrum.Baseline == null) || (ProfileSpectrum.Baseline.Count <= 0))
                    {
                        int nSize = ProfileSpectrum.Position.Count;
                        for(int i = 0; i < nSize; ++i)
                        {
                            double[] ptY = new double[2];
                            ptY[0] = (ProfileSpectrum.Position[i]);
                            ptY[1] = (ProfileSpectrum.Intensity[i]);
                            inputProfileSpectrum.Add(ptY);
                        }
                    }
                    else
                    {
                        int nSize = ProfileSpectrum.Position.Count;
                        for(int i = 0; i < nSize; ++i)
                        {
                            double[] ptY = new double[5];
                            ptY[0] = (ProfileSpectrum.Position[i]);
                            ptY[1] = (ProfileSpectrum.Intensity[i]);
                            ptY[2] = (ProfileSpectrum.Resolution[i]);
                            ptY[3] = (ProfileSpectrum.Noise[i]);
                            ptY[4] = (ProfileSpectrum.Baseline[i]);
                            inputProfileSpectrum.Add(ptY);
                        }
                    }
                }
                
                // The file is checked again here because it may have been removed since the
                // parameters were set.
                if(!File.Exists(_xtractor.Attributes.AveragineTableName))
                {
                    _xtractor.Attributes.AveragineTableName = String.Empty;
                }

                _xtractor.Deconvolute(false);

                // A null result mass array is replaced with a one-element array so that later
                // displays, which need the bin width, do not fail.
                _xtractResults = _xtractor.Results;
                //need the bin width for the centering spectrum and the aligned spectrum displays
                if(_xtractResults.ProfileSpectrum.MassArray() == null)
                {
                    _xtractResults.ProfileSpectrum.MassArray(new double[1]);
                }

                // Results are collected before CleanUpReXtract runs, while the engine still holds
                // its data.
                GenerateResultCollectionXtract();

                HaveUnprocessedInputSpectrum = false;
                HaveDeconvolutionResults = true;

                _xtractor.CleanUpReXtract();
            }
            catch(Exception execute)
            {
                // Any failure, including the validation errors above, is reported with code 3, and
                // a new exception is thrown with the original message text and no inner exception.
                ErrorCode = 3;
                ErrorString = "Xtract failed to execute with exception message: " + execute.Message;
                throw new Exception("Xtract failed to execute with exception message: " + execute.Message);
            }
        }

        /// <summary>
        /// Generates the raw peak profile for Xtract.  It does this by using the Averagine entry fitting ability of Xtract 
        /// to match the theoretical isotope profile (from a molecule of the mass calculated by Xtract)
        /// to positions in the MS data that are near by.
        /// </summary>
        /// <param name="dThisAveragineMass">The mass of the averagine for this calculation</param>
        /// <param name="thisXtractItem">The xtract ItemResultData</param>
        private void GenerateIsotopeProfilesXtract(double dThisAveragineMass, ItemResultDataXtract thisXtractItem)
        {
            // Without an averagine table, or if the interpolation returns nothing, the item gets
            // no isotope distribution and is left unchanged.
            Averagines averagines = _xtractor.AveragineTable;
            if(averagines == null)
            {
                return;
            }

            AveragineEntry averagineEntry;
            try
            {
                averagineEntry = averagines.GetInterpolatedAveragineDistribution(dThisAveragineMass);
                if(averagineEntry == null)
                {
                    return;
                }
            }
            catch(Exception exception)
            {
                ErrorCode = 3;
                ErrorString = "GenerateIsoptopeProfilesXtract couldn't generate and Averagine entry with message: " + exception.Message;
                throw new Exception("GenerateIsoptopeProfilesXtract couldn't generate and Averagine entry with message" + exception.Message);
            }

            // keep at least this many points and possibly include all?
            int limitEntriesByMinThreshold  = averagineEntry.LimitEntriesByMinThreshold(5);
            // get the charge state for later use
            int chargeState = thisXtractItem.ChargeState;
            // The isotope spacing of 1.0023 divided by the charge gives the m/z step between
            // peaks. For example, at charge 2 the step is about 0.501. A charge of zero would
            // divide by zero.
            double monoisotopicMass = thisXtractItem.MonoisotopicMass;

            // let's calculate the monoisotopic m/z first using the monoisotopic cluster
            double monoisotopicMeasuredMz = thisXtractItem.CalcMonoisotopicMeasuredMz;
            double massAbundantMz = thisXtractItem.MostAbundantMz;
            double massAbundentIntensity = thisXtractItem.MostAbundantIntensity;
            // sometimes the monoisotopic mass is not given
            if (monoisotopicMass <= 0.0)
                monoisotopicMass = monoisotopicMeasuredMz;
            // taking Xtract's m/z as the starting point, going +/-, but also checks for limits
            ResultSpectrum inputSpectrum = _xtractResults.InputSpectrum;
            // This assumes the input spectrum holds at least one point; an empty array gives index
            // -1.
            int pts = inputSpectrum.MassArray().Length;
            double maxMz = inputSpectrum.GetMass(pts - 1);
            // If the engine reported no most-abundant peak, its position is estimated from the
            // monoisotopic m/z plus the most-abundant isotope index times the step. The result is
            // capped at the top of the spectrum, and the intensity is taken from the nearest peak
            // within 0.005.
            if (massAbundantMz <= 0 || massAbundentIntensity <= 0)
            {
                //  the averagineEntry.IndexOfMostAbundantLimited is not needed since we overrode the limit test.
                massAbundantMz = monoisotopicMeasuredMz + (averagineEntry.IndexOfMostAbundant * 1.0023 / chargeState);
                massAbundantMz = Math.Min(maxMz, massAbundantMz);
                int massAbundantIndex = inputSpectrum.GetPeakIndex(massAbundantMz, true, true, 5.0e-3);
                massAbundentIntensity = massAbundantIndex >= 0 ? inputSpectrum.GetIntensity(massAbundantIndex) : 0.0;
            }
            // need to be able to show the module approximation also
            double minMz1 = monoisotopicMeasuredMz - (1.0023 / chargeState);
            // The window starts one isotope step below the monoisotopic peak and ends at the last
            // kept isotope after the most abundant one.
            double maxMz1 = massAbundantMz + ((limitEntriesByMinThreshold -
            averagineEntry.IndexOfMostAbundantLimited) * 1.0023 / chargeState);
            // now we want to make sure that we are getting enough input data for after a rescale
            double span = (maxMz1 - minMz1) * 1.5;
            // The window is widened 1.5 times about its centre. For example, 1000.0 to 1002.0
            // becomes 999.5 to 1002.5.
            double center = minMz1 + (((maxMz1 - minMz1) )/ 2.0);
            minMz1 = center - (span / 2.0);
            maxMz1 = center + (span / 2.0);
            // take the nearest index positions, with some to spare (use the same positions for all)
            int indextToUse = inputSpectrum.GetPeakIndex(minMz1, true, true, 0.02);
            if (indextToUse < 0)
                indextToUse = 0;
            int indexToUse1 = inputSpectrum.GetPeakIndex(maxMz1, true, true, 0.02);
            if (indexToUse1 < 0)
                indexToUse1 = pts - 1;
            // just a check
            if (inputSpectrum.GetMass(indexToUse1) > (maxMz1+5.0) && indexToUse1 > 0)
                indexToUse1--;
            // An extra zero-intensity edge point is reserved on each side where the nearest data
            // point lies inside the window, so the profile starts and ends at the window limits.
            int npts = 0;
            if (indexToUse1 >= indextToUse)
                npts = indexToUse1 - indextToUse + 1;
            bool bLowEdge = false;
            if (inputSpectrum.GetMass(indextToUse) > minMz1)
            {
                npts++;

                bLowEdge = true;
            }
            bool bHighEdge = false;
            if (inputSpectrum.GetMass(indexToUse1) < maxMz1)
            {
                npts++;
                bHighEdge = true;
            }
            // first we get the monoisotopic isotope profile from the input spectrum
            // this should be repeatable even if the input spectrum changes so long as the same averagine entry is used
            double maxTheoretical = 0.0; // max intensity of the monoisotopic isotope profile
            PeaksPoint[] pMaxMonoisotopicPoints;
            if (npts > 0)
            {
                pMaxMonoisotopicPoints = new PeaksPoint[npts];
                int baseIndex = 0;
                if (bLowEdge)
                {
                    maxTheoretical = 0.0;
                    pMaxMonoisotopicPoints[0].Position = minMz1;
                    pMaxMonoisotopicPoints[0].Intensity = 0.0;
                    baseIndex = 1;
                }
                // npts is reduced here so that the loop fills only the data points and the last
                // slot stays free for the high-edge point.
                if (bHighEdge)
                    npts--;
                for (int i = 0; i < (npts - baseIndex); i++)
                {
                    pMaxMonoisotopicPoints[i + baseIndex].Position = inputSpectrum.GetMass(i + indextToUse);
                    pMaxMonoisotopicPoints[i + baseIndex].Intensity = inputSpectrum.GetIntensity(i + indextToUse);
                    if (pMaxMonoisotopicPoints[i + baseIndex].Intensity > maxTheoretical)
                    {
                        maxTheoretical = pMaxMonoisotopicPoints[i + baseIndex].Intensity;
                    }
                }
                if (bHighEdge)
                {
                    pMaxMonoisotopicPoints[npts].Position = maxMz1;
                    pMaxMonoisotopicPoints[npts].Intensity = 0.0;

                }
            }
            // now we overwrite with a calculation based upon the VerticalOffsetMonoisotopic
            // first calculate total theoretical value, note that rather than dividing by total we're taking the most abundant value
            // as the total ratio is conserved and we want to set the monoisotopic peak to the max value only.
            if(_xtractResults == null || averagineEntry == null)
            {
                throw new Exception("For some reason we don't have Xtract results or an Averagine entry.");
            }

            // The theoretical distribution is anchored at the most-abundant m/z. Each limited
            // intensity, a percentage, is scaled by the measured most-abundant intensity, so an
            // isotope at 50 with a peak of 2000 gives 1000.
            PeaksPoint[] points = new PeaksPoint[limitEntriesByMinThreshold];
            int indexOfMostAbund = averagineEntry.IndexOfMostAbundantLimited;
            // now overwrite with theoretical determination
            for (int i = 0; i < (limitEntriesByMinThreshold) ; i++)
            {
                points[i].Position = massAbundantMz + ((i - indexOfMostAbund) * (1.0023 / chargeState));
                points[i].Intensity = (averagineEntry.GetLimitedIntensity(i) / 100.0) * massAbundentIntensity;
            }
            
            // now copy the points like points to initialize the spectrum storage
            thisXtractItem.IsostopicDistribution = new Spectrum();
            thisXtractItem.IsostopicDistribution.Position = new List<double>();
            thisXtractItem.IsostopicDistribution.Intensity = new List<double>();

            for (int i = 0; i < points.Length; i++)
            {
                thisXtractItem.IsostopicDistribution.Position.Add(points[i].Position);
                thisXtractItem.IsostopicDistribution.Intensity.Add(points[i].Intensity);
            }

            // store the points for the line of symmetry (vertical on centroid)
            points = new PeaksPoint[2];
            points[0].Position = monoisotopicMass;
            points[0].Intensity = 1.0;
            points[1].Position = massAbundantMz;
            points[1].Intensity = 1.0;
        }

        #endregion //Xtract (deconvolution and presentation of the results) 

        #region Results Presentation
        /// <summary>
        /// Extracts the results from Xtract and caches them.
        /// </summary>
        private void GenerateResultCollectionXtract()
        {
            if(_xtractResults == null)
            {
                throw new Exception("No Xtract results are available.");
            }

            ResultCollectionXtract = new CollectionGroupResultData<ItemResultDataXtract>();


            // The result items are cast to a List, so the engine is expected to return that
            // concrete type.
            if(((List<ResultGroup>)_xtractResults.ResultItems).Count <= 0)
            {
                return;
            }

            double maxValue = 0.0;
            foreach (ResultGroup resultGroup in (List<ResultGroup>)_xtractResults.ResultItems)
            {
                if(resultGroup.SumIntensity > maxValue)
                {
                    maxValue = resultGroup.SumIntensity;
                }
            }

            double intensityCutoff = 0.0;
            // The cutoff is a percentage of the largest group sum. Epsilon is subtracted so that a
            // group exactly at the cutoff is kept; for example, with a maximum of 5000 and a
            // threshold of 10, groups of 500 and above pass.
            if(0.0 < _methodXtract.RelativeAbundanceThreshold)
            {
                intensityCutoff = (maxValue * _methodXtract.RelativeAbundanceThreshold) / 100.0;
                intensityCutoff -= double.Epsilon;
            }

            double relativeAbundanceSum = 0.0;
            foreach(ResultGroup resultGroup in (List<ResultGroup>)_xtractResults.ResultItems)
            {
                if(resultGroup.SumIntensity < intensityCutoff)
                {
                    continue;
                }

                // Groups seen in fewer charge states than the configured minimum are dropped.
                if(((List<ResultMatch>)resultGroup.Items).Count < _methodXtract.MinimumChargeStates)
                {
                    continue;
                }

                GroupResultData<ItemResultDataXtract> resultData = new GroupResultData<ItemResultDataXtract>
                {
                    AveragineMass = resultGroup.AveragineMass,
                    MonoisotopicMass = resultGroup.MonoisotopicMass,
                    SumIntensity = resultGroup.SumIntensity,
                    NumberOfChargeStates = ((List<ResultMatch>)resultGroup.Items).Count,
                    RelativeAbundance = 0.0,
                    ItemResultDataList = new CollectionChargeStates<ItemResultDataXtract>()
                };


                // Relative abundance is 100 times the group sum divided by the largest sum, so the
                // largest surviving group is always 100. relativeAbundanceSum sums only the groups that were kept.
                if(maxValue > 0.0)
                {
                    resultData.RelativeAbundance = (100.0 * resultGroup.SumIntensity) / maxValue;
                    relativeAbundanceSum += resultData.RelativeAbundance;
                }

                for (int i = 0; i < ((List<ResultMatch>)resultGroup.Items).Count; i++)
                {
                    ResultMatch resultMatch = ((List<ResultMatch>)resultGroup.Items)[i];

                    ItemResultDataXtract itemResultData = new ItemResultDataXtract
                    {
                        AvgMonoisotopicMass = resultMatch.AveragedMonoisotopicMass,
                        CalcMonoisotopicMeasuredMz = resultMatch.CalcMonoisotopicMtoz,
                        ChargeState = resultMatch.ChargeState,
                        DeviationFactor = resultMatch.DeviationFactor,
                        DeviationFactorL = resultMatch.DeviationLeft,
                        DeviationFactorR = resultMatch.DeviationRight,
                        ItemState = resultMatch.ItemState,
                        MonoisotopicMass = resultMatch.MonoisotopicMass,
                        MonoisotopicMeasuredMz = resultMatch.MonoisotopicMtoz,
                        MostAbundantIntensity = resultMatch.MostAbundantIntensity,
                        MostAbundantMz = resultMatch.MostAbundantMtoz,
                        ScalingFactor = resultMatch.ScalingFactor,
                        SumIntensity = resultMatch.SumIntensity
                    };

                    GenerateIsotopeProfilesXtract(resultGroup.AveragineMass, itemResultData);
                    resultData.ItemResultDataList.Add(itemResultData);
                }

                // Charge states within a group are ordered by descending monoisotopic m/z.
                resultData.ItemResultDataList.Sort
                (
                    delegate(ItemResultDataXtract x, ItemResultDataXtract y)
                    {
                        return y.CalcMonoisotopicMeasuredMz.CompareTo(x.CalcMonoisotopicMeasuredMz);
                    }
                );
                resultData.ItemResultDataListSize = resultData.ItemResultDataList.Count;

                ResultCollectionXtract.Add(resultData);
            }

            // Groups are ordered by ascending monoisotopic mass, and IDs are then assigned in that
            // order.
            ResultCollectionXtract.Sort
            (
                 delegate(GroupResultData<ItemResultDataXtract> x, GroupResultData<ItemResultDataXtract> y)
                {
                    return x.MonoisotopicMass.CompareTo(y.MonoisotopicMass);
                }
            );

            for (int i = 0; i < ResultCollectionXtract.Count; i++)
            {
                // Fractional abundances of the kept groups add up to 1; if relativeAbundanceSum is 0 they keep
                // their default value.
                if(relativeAbundanceSum > 0.0)
                {
                    ResultCollectionXtract[i].FractionalAbundance = ResultCollectionXtract[i].RelativeAbundance / relativeAbundanceSum;
                }
                ResultCollectionXtract[i].ID = i;
                ResultCollectionXtract[i].ComponentID = RunIDString + "_" + i;
                ResultCollectionXtract[i].StartRT = StartRT;
                ResultCollectionXtract[i].StopRT = StopRT;
            }

            DeconvolutedSpectrum = new Spectrum
            {
                IsCentroid = true,
                Position = new List<double>(),
                Intensity = new List<double>()
            };
            // The insertion keeps the spectrum in ascending order, and a mass equal to an existing
            // one is placed before it. Because the input is already sorted, each insert lands at
            // the end.
            for (int i = 0; i < ResultCollectionXtract.Count; i++)
            {
                double thisPosition = ResultCollectionXtract[i].MonoisotopicMass;
                double thisIntensity = ResultCollectionXtract[i].SumIntensity;

                if (i == 0)
                {
                    DeconvolutedSpectrum.Position.Add(thisPosition);
                    DeconvolutedSpectrum.Intensity.Add(thisIntensity);
                }
                else
                {
                    bool bDone = false;
                    for (int j = 0; j < DeconvolutedSpectrum.Position.Count; j++)
                    {
                        if (thisPosition <= DeconvolutedSpectrum.Position[j])
                        {
                            DeconvolutedSpectrum.Position.Insert(j, thisPosition);
                            DeconvolutedSpectrum.Intensity.Insert(j, thisIntensity);
                            bDone = true;
                            break;
                        }
                    }

                    if (!bDone)
                    {
                        DeconvolutedSpectrum.Position.Add(thisPosition);
                        DeconvolutedSpectrum.Intensity.Add(thisIntensity);
                    }
                }
            }

            // The adduct offset is added only after the spectrum is built, so both the groups and
            // the spectrum are shifted by the same amount.
            if (!_methodXtract.IncludeAdductWithOutputMass)
                return;

            // The offset comes from the adduct element, or from the custom adduct mass when a
            // custom carrier is used.
            double carrierMassOffset = _xtractAttribute.UseCustomAdductMass
                ? _xtractAttribute.CustomAdductMass
                : Formula.AdductMass(_xtractAttribute.AdductElement);
            for (int i = 0; i < ResultCollectionXtract.Count; i++)
            {
                // adjust mass by adding the carrier mass
                ResultCollectionXtract[i].MonoisotopicMass += carrierMassOffset;
                for (int j = 0; j < ResultCollectionXtract[i].ItemResultDataList.Count; j++)
                {
                    // Item masses of zero or less mean the mass was not set, so they are left
                    // unshifted.
                    if (ResultCollectionXtract[i].ItemResultDataList[j].AvgMonoisotopicMass > 0.0)
                        ResultCollectionXtract[i].ItemResultDataList[j].AvgMonoisotopicMass += carrierMassOffset;
                    if (ResultCollectionXtract[i].ItemResultDataList[j].MonoisotopicMass > 0.0)
                        ResultCollectionXtract[i].ItemResultDataList[j].MonoisotopicMass += carrierMassOffset;
                }
            }
            for (int i = 0; i < DeconvolutedSpectrum.Position.Count; i++)
            {
                DeconvolutedSpectrum.Position[i] += carrierMassOffset;
            }
        }
        #endregion //Results Presentation
    }
}
