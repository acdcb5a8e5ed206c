using System;
using System.Globalization;
using TopDownProteomics.Chemistry;

namespace TopDown.Biochemistry
{
    /// <summary>
    /// An amino acid carrying a modification known only by its mass shift (a fixed modification or
    /// a "[mass]" in a RESID string); its masses are the residue's plus the shift.
    /// </summary>
    public class CustomModifiedAminoAcid : Interfaces.IResidue, TopDownProteomics.Biochemistry.IResidue
    {
        private readonly Interfaces.IResidue _residue;

        public CustomModifiedAminoAcid(Interfaces.IResidue residue, double monoisotopicShift, double averageShift)
        {
            _residue = residue;
            MonoisotopicShift = monoisotopicShift;
            AverageShift = averageShift;
        }

        public double MonoisotopicShift { get; }

        public double AverageShift { get; }

        public char Symbol => _residue.Symbol;

        public string ExtendedSymbol => _residue.ExtendedSymbol;

        public string Name => _residue.Name;

        public double MonoisotopicMass => _residue.MonoisotopicMass + MonoisotopicShift;

        public double AverageMass => _residue.AverageMass + AverageShift;

        public double GetMass(MassType massType) => massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;

        /// <summary>
        /// The mass of the residue without the shift.
        /// </summary>
        public double GetBaseMass(MassType massType) => _residue.GetBaseMass(massType);

        /// <summary>
        /// The residue as a RESID string writes it: the shift in brackets before the symbol, for
        /// example "[57.02146]C".
        /// </summary>
        public string GetResidString(MassType massType)
        {
            var shift = massType == MassType.Monoisotopic ? MonoisotopicShift : AverageShift;
            return "[" + shift.ToString(CultureInfo.InvariantCulture) + "]" + Symbol;
        }

        public ChemicalFormula GetChemicalFormula(Interfaces.IElementProvider elementProvider)
        {
            throw new NotSupportedException("A mass-shift modification has no chemical formula.");
        }

        public ChemicalFormula GetChemicalFormula()
        {
            throw new NotSupportedException("A mass-shift modification has no chemical formula.");
        }
    }
}
