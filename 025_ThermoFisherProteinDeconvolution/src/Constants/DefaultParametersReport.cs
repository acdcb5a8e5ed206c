/*
 * Reporting defaults read by MethodBase.SetDefaultReportingParameters: sample info, source
 * spectrum, chromatogram with parameters, deconvolution parameters, deconvolved spectrum and
 * components table are on, while per-component detail tables and plots are off.
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public sealed class DefaultParametersReport
    {
        public const bool DefaultIncludeSampleInfo = true;
        public const bool DefaultIncludeSourceSpectrum = true;
        public const bool DefaultIncludeChroWithParameters = true;
        public const bool DefaultIncludeDeconvolutionParameters = true;
        public const bool DefaultIncludeDeconvolvedSpectrum = true;
        public const bool DefaultIncludeComponentsTable = true;
        public const bool DefaultIncludeComponentDetailTables = false;
        public const bool DefaultIncludeComponentDetailPlots = false;
    }
}
