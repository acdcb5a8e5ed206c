/*
 * Holds the result-database file extension and the type tags for Xtract and ReSpect results, with
 * separate tags for automated runs.
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public static class ConstDefinition
    {
        public const string DbExt = ".sqlite";
        // results types
        public const string TypeXtract = "XT";
        public const string TypeReSpect = "RSP";

        public const string TypeAutoXtract = "XT_AUTO";
        public const string TypeAutoReSpect = "RSP_AUTO";

    }
}
