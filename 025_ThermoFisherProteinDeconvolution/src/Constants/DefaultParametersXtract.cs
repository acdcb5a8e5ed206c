/*
 * Default values for Xtract methods. MethodXtract.SetDefaultMainParameters copies the resolution
 * (15000, into MassResolution), the signal-to-noise threshold (int 3, widened into the double
 * ThresholdSN) and the carrier H. SetDefaultAdvanceParameters copies fit factor 80, remainder
 * threshold 25, the overlap flag, the custom table settings, charges 5 to 50, minimum intensity
 * and expected intensity error.
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public class DefaultParametersXtract
    {
        public const string DefaultOutPutMassType = "M";
        public const int DefaultResolutionAt400Mz = 15000;
        public const int DefaultSnThreshold = 3;
        public const string DefaultChargeCarrier = "H";
        public const double DefaultInputMzRangeLow = 300.0;
        public const double DefaultInputMzRangeHigh = 2000.0;

        public const int DefaultMinNumDetectedCharge = 3;
        public const int DefaultFitFactor = 80;
        public const int DefaultRemainderThreshold = 25;
        public const bool DefaultConsiderOverlaps = true;
        public const bool DefaultUseCustomIsotopeDistributionTbl = false;
        public const string DefaultCustomIsotopeDistributionTbl = "";

        public const int DefaultLowCharge = 5;
        public const int DefaultHighCharge = 50;
        public const int DefaultMinIntensity = 1;
        public const int DefaultExpectedIntensityErr = 3;
    }

}
