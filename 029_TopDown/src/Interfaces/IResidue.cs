using TopDown.Chemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Interfaces
{
    /// <summary>
    /// An amino acid residue which represents a blocked amino acid.
    /// </summary>
    public interface IResidue : IDualMass
    {
        char Symbol { get; }
        string ExtendedSymbol { get; }
        string Name { get; }

        /// <summary>
        /// These are the masses that GetMass chooses between by MassType.
        /// </summary>
        double MonoisotopicMass { get; }
        double AverageMass { get; }

        /// <summary>
        /// The base mass is separate from MonoisotopicMass and AverageMass.
        /// </summary>
        double GetBaseMass(MassType massType);
        ChemicalFormula GetChemicalFormula(IElementProvider elementProvider);
    }
}
