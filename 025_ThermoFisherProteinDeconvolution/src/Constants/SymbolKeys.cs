/*
 * String keys for mass types and charge carriers; "H" matches both default ChargeCarrier values
 * and "M" the Xtract default output mass type.
 */
namespace ThermoFisher.ProteinDeconvolution.DataStructure.Constants
{
    public class SymbolKeys
    {
        public const string M = "M";
        public const string MhPlus = "MH+";
        public const string HPlus = "H";
        public const string K = "K";
        public const string Na = "Na";
        public const string D = "D";
        public const string Cust = "Custom";

    }
}
