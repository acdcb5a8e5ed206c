namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// Turns a peptide sequence into the element list of its formula.
    /// </summary>
    public interface IPeptideParser
    {
        ElementList ParsePeptide(string sequence, string adduct, int electrons, int adductLimit, bool addWater);
    }
}
