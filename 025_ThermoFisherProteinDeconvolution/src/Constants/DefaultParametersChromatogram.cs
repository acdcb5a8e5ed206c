/*
 * Chromatogram defaults; MethodBase.SetDefaultChromatogramParameters copies only the relative
 * intensity threshold (1.0) and the noise width threshold (0.2).
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public sealed class DefaultParametersChromatogram
    {
        public const string DefaultChromatogramType = "TIC";
        public const bool DefaultUseRestrictedTime = false;
        public const double DefaultRelativeIntensityThreshold = 1.0;
        public const double DefaultNoiseWidthThreshold = 0.2;
    }
}
