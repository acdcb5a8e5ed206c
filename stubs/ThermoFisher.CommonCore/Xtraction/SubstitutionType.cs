// Stand-in for the instrument vendor's data SDK (Xtraction): the kind of molecule the averagine stands for, written from its callers.
namespace ThermoFisher.CommonCore.Xtraction
{
    public enum SubstitutionType
    {
        Peptide,
        Nucleotide
    }
}
