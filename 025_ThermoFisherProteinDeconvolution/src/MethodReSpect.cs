/*
 * ReSpect-specific settings added to MethodBase: charge polarity, peak model shape and width,
 * noise handling, iteration count, mass tolerance, adjacent-charge limits and a quality score
 * threshold, all attributes of the shared Method element. Constructing it sets both peak model
 * strings to "default", then fills the main and advanced defaults from DefaultParametersReSpect;
 * chromatogram, reporting and automation defaults stay at type defaults until their MethodBase
 * setters are called.
 */
using System;
using System.Xml.Serialization;
using ThermoFisher.ProteinDeconvolution.DataStructure.Constants;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Method")]
    public class MethodReSpect : MethodBase
    {
        #region Properties

        [XmlAttribute] public bool NegativeCharge { get; set; }

        [XmlAttribute] public int MinPeakSignificance { get; set; }

        [XmlAttribute] public int PeakWidth { get; set; }

        [XmlAttribute] public int FeatureWidth { get; set; }

        [XmlAttribute] public bool UseRelativeIntensities { get; set; }

        [XmlAttribute] public double BaselineFit { get; set; }

        [XmlAttribute] public int NoiseRejection { get; set; }

        [XmlAttribute] public double TargetPeakMass { get; set; }

        /// <summary>
        /// TargetPeakMz, TargetPeakWidthMzL, TargetPeakWidthMzR and DoGeneratePeakModel get no
        /// default in this class, so a new instance holds 0 and false.
        /// </summary>
        [XmlAttribute] public double TargetPeakMz { get; set; }

        [XmlAttribute] public double TargetPeakShapeL { get; set; }

        [XmlAttribute] public double TargetPeakShapeR { get; set; }

        [XmlAttribute] public double TargetPeakWidthMzL { get; set; }

        [XmlAttribute] public double TargetPeakWidthMzR { get; set; }

        [XmlAttribute] public int NumberOfPeakModels { get; set; }

        [XmlAttribute] public bool DoGeneratePeakModel { get; set; }

        [XmlAttribute] public string PeakModelType { get; set; }

        [XmlAttribute] public string PeakModelClass { get; set; }

        [XmlAttribute] public int NumberOfIterations { get; set; }

        /// <summary>
        /// Read together with IsPpmTolerance; the defaults pair 0.05 with IsPpmTolerance false.
        /// </summary>
        [XmlAttribute] public double MassTolerance { get; set; }

        [XmlAttribute] public bool IsPpmTolerance { get; set; }

        [XmlAttribute] public bool NoiseCompensation { get; set; }

        [XmlAttribute] public int HighNumberAdjacentCharges { get; set; }

        [XmlAttribute] public int LowNumberAdjacentCharges { get; set; }

        /// <summary>
        /// Neither default method sets QualityScoreThreshold, so a new instance holds 0.0.
        /// </summary>
        [XmlAttribute] public double QualityScoreThreshold { get; set; }

        #endregion

        #region ctors

        /// <summary>
        /// Runs after MethodBase's constructor; the main and advanced sets assign disjoint
        /// properties, so their order does not change the result.
        /// </summary>
        public MethodReSpect()
        {
            PeakModelType = "default";
            PeakModelClass = "default";
            SetDefaultMainParameters();
            SetDefaultAdvanceParameters();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Overwrites these eleven properties, including any values already loaded from XML, so it
        /// also serves to restore the main defaults.
        /// </summary>
        public sealed override void SetDefaultMainParameters()
        {
            ChargeCarrier = DefaultParametersReSpect.DefaultChargeCarrier;
            OutputMassHigh = DefaultParametersReSpect.DefaultOutputMassHigh;
            OutputMassLow = DefaultParametersReSpect.DefaultOutputMassLow;
            MassTolerance = DefaultParametersReSpect.DefaultMassTolerance;
            IsPpmTolerance = DefaultParametersReSpect.DefaultIsPpmTolerance;
            InputMzLow = DefaultParametersReSpect.DefaultInputMzRangeLow;
            InputMzHigh = DefaultParametersReSpect.DefaultInputMzRangeHigh;
            TargetPeakMass = DefaultParametersReSpect.DefaultTargeMass;
            ChargeLow = DefaultParametersReSpect.DefaultChargeStateLow;
            ChargeHigh = DefaultParametersReSpect.DefaultChargeStateHigh;
            NegativeCharge = DefaultParametersReSpect.DefaultNegativeCharge;
        }

        /// <summary>
        /// Sets fourteen properties, none shared with the main set.
        /// </summary>
        public sealed override void SetDefaultAdvanceParameters()
        {
            HighNumberAdjacentCharges = DefaultParametersReSpect.DefaultAdjacentChargeHigh;
            LowNumberAdjacentCharges = DefaultParametersReSpect.DefaultAdjacentChargeLow;

            FeatureWidth = DefaultParametersReSpect.DefaultFeatureWidth;
            PeakWidth = DefaultParametersReSpect.DefaultPeakWidth;
            // BaselineFit is a double, so the int default 0 becomes 0.0.
            BaselineFit = DefaultParametersReSpect.DefaultDegreeOfFit;
            NoiseRejection = DefaultParametersReSpect.DefaultNoiseRejection;

            UseRelativeIntensities = DefaultParametersReSpect.DefaultUseRelativeIntensities;
            NumberOfIterations = DefaultParametersReSpect.DefaultNumberOfIternations;
            NoiseCompensation = DefaultParametersReSpect.DefaultNoiseCompensation;

            NumberOfPeakModels = DefaultParametersReSpect.DefaultNumberOfPeakModels;
            TargetPeakShapeL = DefaultParametersReSpect.DefaultLeftPeakShape;
            TargetPeakShapeR = DefaultParametersReSpect.DefaultRightPeakShape;
            // ResolutionAt400 is inherited from MethodBase; the int 15000 is stored as the double
            // 15000.0.
            ResolutionAt400 = DefaultParametersReSpect.DefaultResolutionAt400Mz;
            MinPeakSignificance = DefaultParametersReSpect.DefaultMinPeakSignificance;
        }

        #endregion
    }
}
