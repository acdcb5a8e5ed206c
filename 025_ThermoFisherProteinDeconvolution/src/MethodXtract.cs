/*
 * Xtract-specific settings on top of MethodBase: resolution, minimum intensity, custom isotope
 * distribution table, overlap handling, fit and remainder thresholds, signal-to-noise threshold,
 * minimum charge states and file names, serialized as Method attributes. The constructor sets
 * MinimumChargeStates to 1, then applies the main and then the advanced defaults from
 * DefaultParametersXtract.
 */
using System;
using System.Xml.Serialization;
using ThermoFisher.ProteinDeconvolution.DataStructure.Constants;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [XmlRoot("Method")]
    [Serializable]
    public class MethodXtract : MethodBase
    {
        [XmlAttribute] public int MassResolution { get; set; }

        [XmlAttribute] public int MinIntensity { get; set; }

        [XmlAttribute] public bool UseCustomDistributionTbl { get; set; }

        [XmlAttribute] public string CustomDistributionTbl { get; set; }

        [XmlAttribute] public bool ConsiderOverlaps { get; set; }

        [XmlAttribute] public int ExpectedIntensityErr { get; set; }

        [XmlAttribute] public string FilterString { get; set; }

        [XmlAttribute] public int FitFactor { get; set; }

        [XmlAttribute] public int RemainderThreshold { get; set; }

        [XmlAttribute] public double ThresholdSN { get; set; }

        [XmlAttribute] public string AnalyzerType { get; set; }

        [XmlAttribute] public int MinimumChargeStates { get; set; }

        [XmlAttribute] public bool AddRemainderAfterwards { get; set; }

        [XmlAttribute] public bool IsNegativeIon { get; set; }

        [XmlAttribute] public bool LowDeviationFirst { get; set; }

        [XmlAttribute] public int OptionalSets { get; set; }

        [XmlAttribute] public string ResultFileName { get; set; }

        [XmlAttribute] public string SpectrumFileName { get; set; }

        [XmlAttribute] public string SubstitutionStyle { get; set; }

        [XmlAttribute] public bool TryCharges { get; set; }

        #region ctors
        /// <summary>
        /// Neither default method touches MinimumChargeStates, so 1 stays until a caller changes
        /// it.
        /// </summary>
        public MethodXtract()
        {
            MinimumChargeStates = 1;
            SetDefaultMainParameters();
            SetDefaultAdvanceParameters();

        }
        #endregion

        #region Public methods

        /// <summary>
        /// Sets only resolution, the S/N threshold and the carrier; unlike MethodReSpect, the input
        /// m/z and output mass ranges are not set here and stay 0 on a new instance.
        /// </summary>
        public sealed override void SetDefaultMainParameters()
        {
            MassResolution = DefaultParametersXtract.DefaultResolutionAt400Mz;
            // The int 3 is widened to the double 3.0.
            ThresholdSN = DefaultParametersXtract.DefaultSnThreshold;
            ChargeCarrier = DefaultParametersXtract.DefaultChargeCarrier;
        }

        /// <summary>
        /// Besides Xtract fields this sets the inherited ChargeLow and ChargeHigh to 5 and 50, so
        /// calling it after loading a method also resets the charge range.
        /// </summary>
        public sealed override void SetDefaultAdvanceParameters()
        {
            FitFactor = DefaultParametersXtract.DefaultFitFactor;
            RemainderThreshold = DefaultParametersXtract.DefaultRemainderThreshold;
            ConsiderOverlaps = DefaultParametersXtract.DefaultConsiderOverlaps;
            UseCustomDistributionTbl = DefaultParametersXtract.DefaultUseCustomIsotopeDistributionTbl;
            CustomDistributionTbl = DefaultParametersXtract.DefaultCustomIsotopeDistributionTbl;
            ChargeHigh = DefaultParametersXtract.DefaultHighCharge;
            ChargeLow = DefaultParametersXtract.DefaultLowCharge;
            MinIntensity = DefaultParametersXtract.DefaultMinIntensity;
            ExpectedIntensityErr = DefaultParametersXtract.DefaultExpectedIntensityErr;
        }

        #endregion

    }
}
