/*
 * Converts between a precursor m/z at a given charge and the singly protonated mass. For m/z 500
 * at charge 2, PeptideMass gives 1000 − 1.00727642 = 998.99272358, and PrecursorMass converts that
 * back to 500.
 */
namespace ThermoFisher.PSIFile
{
    internal class Mass
    {
        #region Constructors

        #endregion

        #region Private

        private const double Proton = 1.007276420;

        #endregion

        #region Public

        public static double PeptideMass(double precursorMass, int charge)
        {
            return precursorMass * charge - Proton * (charge - 1);
        }


        public static double PrecursorMass(double peptideMass, int charge)
        {
            // At charge 1 or below, the input is returned unchanged.
            return charge > 1 ? (peptideMass + Proton * (charge - 1)) / charge : peptideMass;
        }

        #endregion
    }
}
