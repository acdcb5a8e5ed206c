/*
 * Shared settings for a deconvolution run, serialized as attributes of a Method element: input m/z
 * and output mass ranges, charge range and carrier, time window and chromatogram settings,
 * reference spectrum, report sections and automation output. MethodReSpect and MethodXtract add
 * algorithm-specific properties and implement SetDefaultMainParameters and
 * SetDefaultAdvanceParameters, which their constructors call after this constructor has run. No
 * shown constructor calls the chromatogram, automation or reporting default setters, so until a
 * caller invokes them those properties keep their type defaults: false, zero or null.
 */
using System;
using System.Xml.Serialization;
using ThermoFisher.ProteinDeconvolution.DataStructure.Constants;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [XmlRoot("Method")]
    [Serializable]
    public abstract class MethodBase
    {
        [XmlAttribute] public string MethodName { get; set; }

        [XmlAttribute] public string RunID { get; set; }
        [XmlAttribute] [Obsolete] public string Adduct { get; set; }

        /// <summary>
        /// MethodReSpect's defaults set the input window to 800 to 4000, while MethodXtract's
        /// default methods leave InputMzLow and InputMzHigh at 0.
        /// </summary>
        [XmlAttribute] public double InputMzHigh { get; set; }

        [XmlAttribute] public double InputMzLow { get; set; }

        [XmlAttribute] public double OutputMassHigh { get; set; }

        [XmlAttribute] public double OutputMassLow { get; set; }

        /// <summary>
        /// ReSpect fills ChargeLow and ChargeHigh with 10 and 100 in its main defaults, Xtract with
        /// 5 and 50 in its advanced defaults, so which default method is called decides whether the
        /// charge range is reset.
        /// </summary>
        [XmlAttribute] public int ChargeHigh { get; set; }

        [XmlAttribute] public int ChargeLow { get; set; }

        /// <summary>
        /// Both derived classes default this to "H", the SymbolKeys.HPlus key.
        /// </summary>
        [XmlAttribute] public string ChargeCarrier { get; set; }

        [XmlAttribute] public double AdductMass { get; set; }

        // Time
        [XmlAttribute] public double StartTime { get; set; }

        [XmlAttribute] public double EndTime { get; set; }

        [XmlAttribute] public double RetentionTime { get; set; }
        /// <summary>
        /// SetDefaultChromatogramParameters leaves ChromatogramType and UseRestrictedTime
        /// untouched.
        /// </summary>
        [XmlAttribute] public string ChromatogramType { get; set; }
        [XmlAttribute] public bool UseRestrictedTime { get; set; }

        /// <summary>
        /// A separate m/z range from InputMzLow and InputMzHigh; no default method here sets it.
        /// </summary>
        [XmlAttribute] public double InputMzHighChro { get; set; }
        [XmlAttribute] public double InputMzLowChro { get; set; }
        [XmlAttribute] public bool IncludeAdductWithOutputMass { get; set; }
        [XmlAttribute] public double RelativeAbundanceThreshold { get; set; }

        [XmlAttribute("RelativeIntensityThreshold ")] public double RelativeIntensityThreshold { get; set; }

        [XmlAttribute] public double NoiseWidthThreshold { get; set; }

        [XmlAttribute] public bool EnableDoEvents { get; set; }

        [XmlAttribute] public double ResolutionAt400 { get; set; }

        [XmlAttribute] public long ReferenceSpectrumId { get; set; }
        [XmlAttribute] public string ReferenceSpectrumName { get; set; }
        [XmlAttribute] public bool ReferenceSpectrumEnabled { get; set; }

        // Reporting Parameters
        [XmlAttribute] public bool IncludeSampleInfo { get; set; }

        [XmlAttribute] public bool IncludeSourceSpectrum { get; set; }

        [XmlAttribute] public bool IncludeChroWithParameters { get; set; }

        [XmlAttribute] public bool IncludeDeconvolutionParameters { get; set; }

        [XmlAttribute] public bool IncludeDeconvolvedSpectrum { get; set; }

        [XmlAttribute] public bool IncludeComponentsTable { get; set; }

        [XmlAttribute] public bool IncludeComponentDetailTables { get; set; }

        [XmlAttribute] public bool IncludeComponentDetailPlots { get; set; }

        [XmlAttribute] public bool IsCalculateXIC { get; set; }

        //Automation Parameters
        [XmlAttribute] public bool SaveAsPdf { get; set; }

        [XmlAttribute] public bool PrintReport { get; set; }

        [XmlAttribute] public bool ConcatenateAllReports { get; set; }
        [XmlAttribute] public string PrinterName { get; set; }

        /// <summary>
        /// Both values equal the type defaults already; derived constructors run after this body,
        /// so their default calls override nothing set here.
        /// </summary>
        protected MethodBase()
        {
            RelativeAbundanceThreshold = 0;
            EnableDoEvents = false;
        }

        // Sets the default parameters for the various method properties

        public virtual void SetDefaultChromatogramParameters()
        {
            RelativeIntensityThreshold = DefaultParametersChromatogram.DefaultRelativeIntensityThreshold;
            NoiseWidthThreshold = DefaultParametersChromatogram.DefaultNoiseWidthThreshold;
        }

        /// <summary>
        /// Calling this overwrites automation values that were loaded from XML or set by the user.
        /// </summary>
        public virtual void SetDefaultAutomationParameters()
        {
            SaveAsPdf = DefaultParametersAutomation.DefaultSaveToPdf;
            PrintReport = DefaultParametersAutomation.DefaultAutoPrint;

            PrinterName = DefaultParametersAutomation.DefaultSelectedPrinter;
            ConcatenateAllReports = DefaultParametersAutomation.DefaultConcatenateAllReports;
        }


        /// <summary>
        /// Sets all eight Include flags from DefaultParametersReport; IsCalculateXIC is not among
        /// them and keeps its value.
        /// </summary>
        public virtual void SetDefaultReportingParameters()
        {
            IncludeChroWithParameters = DefaultParametersReport.DefaultIncludeChroWithParameters;
            IncludeComponentDetailPlots = DefaultParametersReport.DefaultIncludeComponentDetailPlots;
            IncludeComponentDetailTables = DefaultParametersReport.DefaultIncludeComponentDetailTables;
            IncludeComponentsTable = DefaultParametersReport.DefaultIncludeComponentsTable;
            IncludeDeconvolutionParameters = DefaultParametersReport.DefaultIncludeDeconvolutionParameters;
            IncludeDeconvolvedSpectrum = DefaultParametersReport.DefaultIncludeDeconvolvedSpectrum;
            IncludeSampleInfo = DefaultParametersReport.DefaultIncludeSampleInfo;
            IncludeSourceSpectrum = DefaultParametersReport.DefaultIncludeSourceSpectrum;
        }


        /// <summary>
        /// Derived constructors call main first, then advanced; both derived overrides are sealed,
        /// so these calls during construction always run the shown implementations.
        /// </summary>
        public abstract void SetDefaultMainParameters();
        public abstract void SetDefaultAdvanceParameters();
    }
}
