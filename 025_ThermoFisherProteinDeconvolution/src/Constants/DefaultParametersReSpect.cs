/*
 * Default values for ReSpect methods, copied by MethodReSpect.SetDefaultMainParameters and
 * SetDefaultAdvanceParameters. The main set gives output mass 10000 to 160000, input m/z 800 to
 * 4000, charge states 10 to 100, carrier H and a 0.05 tolerance with ppm off. The advanced set
 * covers adjacent charges, widths, noise handling, iterations, peak models and resolution. Some
 * names differ from their targets: DefaultTargeMass goes to TargetPeakMass, DefaultDegreeOfFit to
 * BaselineFit, and DefaultLeftPeakShape and DefaultRightPeakShape to TargetPeakShapeL and
 * TargetPeakShapeR.
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public sealed class DefaultParametersReSpect
    {
        public const bool DefaultNegativeCharge = false;
        public const string DefaultChargeCarrier = "H";
        public const double DefaultOutputMassLow = 10000;
        public const double DefaultOutputMassHigh = 160000;
        public const double DefaultMassTolerance = 0.05;
        public const bool DefaultIsPpmTolerance = false;
        public const double DefaultTargeMass = 150000;

        public const int DefaultChargeStateLow = 10;
        public const int DefaultChargeStateHigh = 100;
        public const double DefaultInputMzRangeLow = 800.0;
        public const double DefaultInputMzRangeHigh = 4000.0;

        public const int DefaultNoiseRejection = 95;
        public const bool DefaultUseRelativeIntensities = true;
        public const int DefaultPeakWidth = 0;
        public const int DefaultFeatureWidth = 0;
        public const int DefaultDegreeOfFit = 0;
        public const int DefaultNumberOfIternations = 3;
        public const bool DefaultNoiseCompensation = true;

        public const int DefaultAdjacentChargeLow = 6;
        public const int DefaultAdjacentChargeHigh = 10;

        public const int DefaultNumberOfPeakModels = 1;
        public const double DefaultLeftPeakShape = 2.0;
        public const double DefaultRightPeakShape = 2.0;
        public const int DefaultResolutionAt400Mz = 15000;
        public const int DefaultMinPeakSignificance = 1;
        public const double DefaultQualityScoreThreshold = 0;
    }
}
