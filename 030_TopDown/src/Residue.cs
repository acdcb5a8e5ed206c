/*
 * Holds one residue's masses, formula text, symbol and name in a shape System.Text.Json can write
 * and read. Built from a library residue, it takes the masses and the formula string from that
 * residue's chemical formula and caches that formula. Built from JSON, it sets only the text
 * fields, so SetChemicalFormula must run before the parameterless GetChemicalFormula, which
 * otherwise throws.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Biochemistry;

namespace TopDown
{
   public class Residue : IResidue, IHasMass, IHasChemicalFormula
    {
        // Public Properties To Be Serialized:
        public double MonoisotopicMass { get; set; }
        public double AverageMass { get; set; }
        public string Formula { get; set; }
        public char Symbol { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// For convert to Json
        /// </summary>
        /// <param name="residue"></param>
        public Residue(TopDownProteomics.Biochemistry.IResidue residue) 
        {
            // The cast is unchecked, so a residue that does not implement IHasChemicalFormula
            // throws InvalidCastException here.
            _chemicalFormula = ((IHasChemicalFormula)residue).GetChemicalFormula();
            MonoisotopicMass = _chemicalFormula.GetMass(MassType.Monoisotopic);
            AverageMass = _chemicalFormula.GetMass(MassType.Average);
            Formula = TopDownProteomics.Chemistry.ChemistryUtility.GetChemicalFormulaString(_chemicalFormula);
            Symbol = residue.Symbol;
            Name = residue.Name;
        }

        /// <summary>
        /// For convert from Json
        /// </summary>
        /// <param name="monoisotopicMass"></param>
        /// <param name="averageMass"></param>
        /// <param name="formula"></param>
        /// <param name="symbol"></param>
        /// <param name="name"></param>
        [JsonConstructor]
        public Residue(double monoisotopicMass, double averageMass, string formula, char symbol, string name)
        {
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
            Formula = formula;
            Symbol = symbol;
            Name = name;
        }

        /// <summary>
        /// Parses Formula on every call and neither reads nor fills the cached formula.
        /// </summary>
        public ChemicalFormula GetChemicalFormula(IElementProvider elementProvider) 
        {
            return ChemicalFormula.ParseString(Formula, elementProvider);
        }

        ChemicalFormula? _chemicalFormula;
        public ChemicalFormula GetChemicalFormula()
        {
            return _chemicalFormula ?? throw new TopDownException("Chemical formula hasn't been set.");
        }

        internal void SetChemicalFormula(IElementProvider elementProvider)
        {
            // The cache is filled only once, so a formula already set, such as by the first
            // constructor, is kept even if Formula has changed since.
            if (_chemicalFormula is null)
            {
                // Null or empty text becomes an empty formula instead of being parsed.
                if (String.IsNullOrEmpty(Formula))
                {
                    _chemicalFormula = ChemicalFormula.Empty;
                }
                else
                {
                    _chemicalFormula = ChemicalFormula.ParseString(Formula, elementProvider);
                }
            }
        }

        public double GetMass(MassType massType)
        {
            // Any value other than Monoisotopic, including undefined enum values, returns
            // AverageMass.
            switch (massType)
            {
                case MassType.Monoisotopic: return MonoisotopicMass;
                default: return AverageMass;
            }
        }
    }
}
