using TopDownProteomics.Chemistry;

namespace TopDown.Biochemistry
{
    /// <summary>
    /// A residue carrying one modification: the residue's symbol and name, its mass plus the
    /// modification's delta mass, its formula plus the modification's formula. Two modifications
    /// at one position nest, each wrapping the one before.
    /// </summary>
    public class ModifiedResidue : TopDownProteomics.Biochemistry.IResidue
    {
        private readonly TopDownProteomics.Biochemistry.IResidue _residue;

        public ModifiedResidue(TopDownProteomics.Biochemistry.IResidue residue, IModification modification)
        {
            _residue = residue;
            Modification = modification;
        }

        public IModification Modification { get; }

        public char Symbol => _residue.Symbol;

        public string Name => _residue.Name;

        public double GetMass(MassType massType)
        {
            return _residue.GetMass(massType) + Modification.GetDeltaMass(massType);
        }

        public ChemicalFormula GetChemicalFormula()
        {
            return _residue.GetChemicalFormula().Add(Modification.GetChemicalFormula());
        }
    }
}
