/*
 * A test residue provider built on a fixed table of monoisotopic masses. Each residue reports that
 * one mass for both mass types. The static Mass method sums the same table over a string, so
 * expected masses in tests match what the provider gives.
 */
using TopDown.Chemistry;
using TopDownProteomics.Chemistry;
using TopDown.Interfaces;

namespace TopDown.SequenceTag.Tests;

/// <summary>
/// The residues the tests use, with their monoisotopic masses (average masses are not needed).
/// </summary>
internal class AminoAcids : IAminoAcidProvider
{
    private static readonly Dictionary<char, double> Masses = new()
    {
        ['G'] = 57.02146, ['A'] = 71.03711, ['S'] = 87.03203, ['P'] = 97.05276, ['V'] = 99.06841,
        ['T'] = 101.04768, ['C'] = 103.00919, ['L'] = 113.08406, ['N'] = 114.04293, ['D'] = 115.02694,
        ['Q'] = 128.05858, ['K'] = 128.09496, ['E'] = 129.04259, ['M'] = 131.04049, ['H'] = 137.05891,
        ['F'] = 147.06841, ['R'] = 156.10111, ['Y'] = 163.06333, ['W'] = 186.07931,
    };

    /// <summary>
    /// Each provider instance builds its residue objects once from the shared table.
    /// </summary>
    private readonly Dictionary<char, IResidue> _residues = Masses.ToDictionary(p => p.Key, p => (IResidue)new Residue(p.Key, p.Value));

    public IResidue GetAminoAcid(char symbol) => _residues[symbol];

    public IEnumerable<IResidue> GetAminoAcids() => _residues.Values;

    /// <summary>
    /// Mass("GS") = 57.02146 + 87.03203 = 144.05349; an empty string gives 0, and no water is
    /// added.
    /// </summary>
    public static double Mass(string sequence) => sequence.Sum(c => Masses[c]);

    private class Residue : IResidue
    {
        public Residue(char symbol, double mass)
        {
            Symbol = symbol;
            MonoisotopicMass = mass;
            // The average mass is set to the monoisotopic value, so GetMass gives the same number
            // for either mass type.
            AverageMass = mass;
        }

        public char Symbol { get; }
        public string ExtendedSymbol => Symbol.ToString();
        public string Name => Symbol.ToString();
        public double MonoisotopicMass { get; }
        public double AverageMass { get; }
        public double GetBaseMass(MassType massType) => GetMass(massType);
        public double GetMass(MassType massType) => massType == MassType.Average ? AverageMass : MonoisotopicMass;
        /// <summary>
        /// These residues carry masses only, so asking for a formula throws.
        /// </summary>
        public ChemicalFormula GetChemicalFormula(TopDown.Interfaces.IElementProvider elementProvider) => throw new NotSupportedException();
    }
}
