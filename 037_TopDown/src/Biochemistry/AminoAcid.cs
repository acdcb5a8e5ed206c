using System;
using TopDownProteomics.Chemistry;

namespace TopDown.Biochemistry
{
    /// <summary>
    /// An amino acid residue read from the legacy aa_mass table: one- and three-letter codes, name
    /// and the stored masses. The table holds no formula, so one is known only when given.
    /// </summary>
    public class AminoAcid : Interfaces.IResidue, TopDownProteomics.Biochemistry.IResidue
    {
        public AminoAcid(char symbol, string threeLetterCode, string name, double monoisotopicMass, double averageMass, string formula)
        {
            Symbol = symbol;
            ThreeLetterCode = threeLetterCode;
            Name = name;
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            Formula = formula;
        }

        /// <summary>
        /// For NHibernate, which fills the stored members in after construction.
        /// </summary>
        private AminoAcid()
        {
        }

        /// <summary>
        /// The stored row id: the one-letter code as a number (repositories look residues up by it).
        /// </summary>
        public int Id => Symbol;

        public char Symbol { get; }

        public string ExtendedSymbol => Symbol.ToString();

        public string ThreeLetterCode { get; }

        public string Name { get; }

        public double MonoisotopicMass { get; }

        public double AverageMass { get; }

        public string Formula { get; }

        public double GetMass(MassType massType) => massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;

        public double GetBaseMass(MassType massType) => GetMass(massType);

        public ChemicalFormula GetChemicalFormula(Interfaces.IElementProvider elementProvider)
        {
            throw new NotSupportedException($"No chemical formula is known for amino acid {Symbol}.");
        }

        public ChemicalFormula GetChemicalFormula()
        {
            throw new NotSupportedException($"No chemical formula is known for amino acid {Symbol}.");
        }
    }
}
