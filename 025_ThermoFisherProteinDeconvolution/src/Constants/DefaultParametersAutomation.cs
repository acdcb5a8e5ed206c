/*
 * Defaults copied by MethodBase.SetDefaultAutomationParameters: save to PDF on, automatic printing
 * off, report concatenation on.
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public sealed class DefaultParametersAutomation
    {
        public const bool DefaultSaveToPdf = true;
        public const bool DefaultAutoPrint = false;
        public const bool DefaultConcatenateAllReports = true;
        public const string DefaultSelectedPrinter = "";
    }
}
