/*
 * Builds a fixed table of 22 residues once, in the constructor, keyed by their one-letter symbol.
 * Each formula is parsed against the given element provider, and the residue's monoisotopic and
 * average masses are worked out from it. GetResidue looks up a single symbol, and GetResidues
 * returns them all.
 */
using System.Collections.Generic;
using System.Linq;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Tests
{
    /// <summary>
    /// Residue provider of the 20 standard amino acids plus selenocysteine (U) and pyrrolysine (O),
    /// each as its residue formula (the free amino acid less one water), with masses worked out
    /// from the given element provider.
    /// </summary>
    public class MockAminoAcidProvider : IResidueProvider
    {
        private readonly Dictionary<char, IResidue> _residues;

        public MockAminoAcidProvider(IElementProvider elementProvider)
        {
            var table = new (char Symbol, string Name, string Formula)[]
            {
                ('A', "Alanine", "C3H5NO"), ('C', "Cysteine", "C3H5NOS"), ('D', "Aspartic Acid", "C4H5NO3"),
                ('E', "Glutamic Acid", "C5H7NO3"), ('F', "Phenylalanine", "C9H9NO"), ('G', "Glycine", "C2H3NO"),
                ('H', "Histidine", "C6H7N3O"), ('I', "Isoleucine", "C6H11NO"), ('K', "Lysine", "C6H12N2O"),
                ('L', "Leucine", "C6H11NO"), ('M', "Methionine", "C5H9NOS"), ('N', "Asparagine", "C4H6N2O2"),
                ('O', "Pyrrolysine", "C12H19N3O2"), ('P', "Proline", "C5H7NO"), ('Q', "Glutamine", "C5H8N2O2"),
                ('R', "Arginine", "C6H12N4O"), ('S', "Serine", "C3H5NO2"), ('T', "Threonine", "C4H7NO2"),
                ('U', "Selenocysteine", "C3H5NOSe"), ('V', "Valine", "C5H9NO"), ('W', "Tryptophan", "C11H10N2O"),
                ('Y', "Tyrosine", "C9H9NO2"),
            };

            _residues = new Dictionary<char, IResidue>();
            foreach (var (symbol, name, formula) in table)
            {
                ChemicalFormula chemicalFormula = ChemicalFormula.ParseString(formula, elementProvider);
                // The masses come from the parsed formula. For glycine, C2H3NO, they sum two C,
                // three H, one N and one O using the provider's element masses.
                var residue = new Residue(chemicalFormula.GetMass(MassType.Monoisotopic), chemicalFormula.GetMass(MassType.Average), formula, symbol, name);
                // The residue also gets its chemical formula from the same element provider that
                // its masses came from.
                residue.SetChemicalFormula(elementProvider);
                _residues.Add(symbol, residue);
            }
        }

        public IResidue GetResidue(char symbol)
        {
            // The lookup is case-sensitive: a lowercase 'a', or any symbol not in the table,
            // throws a TopDownException that names the character.
            return _residues.TryGetValue(symbol, out IResidue residue) ? residue : throw new TopDownException("Unknown amino acid character: " + symbol);
        }

        public IEnumerable<IResidue> GetResidues()
        {
            // Returns the dictionary's value collection itself, holding all 22 residues.
            return _residues.Values;
        }
    }
}
