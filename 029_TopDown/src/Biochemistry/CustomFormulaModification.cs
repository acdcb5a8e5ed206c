/*
 * Wraps a chemical formula as a user-defined modification whose delta mass always comes from that
 * formula. Its id is the monoisotopic mass counted in steps of MassIdPrecision and rounded, and
 * its default name joins the set id with the formula string. CreateFromFeature parses the
 * feature's replacement sequence as a formula, using the given element provider, and takes the
 * feature description as the name.
 */
using System;
using System.Collections.Generic;
using TopDown.Proteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;


namespace TopDown.Biochemistry
{
    public class CustomFormulaModification : CustomModificationBase, IModification, IModificationIdentifier
    {
        public const double MassIdPrecision = 0.0001;

        private static readonly IModificationType CustomModificationType = new ModificationType(TopDown.Biochemistry.ModificationType.Custom, "Custom Formula", CustomModificationColor);

        public CustomFormulaModification(ChemicalFormula formula, string name = null, ICollection<char> allowedResidueSymbols = null)
        {
            CustomFormula = formula;
            // Example: a monoisotopic mass of 15.9949 divided by 0.0001 rounds to 159949. Any two
            // formulas whose masses round to the same step get the same id.
            ModificationId = (int)Math.Round(formula.GetMass(MassType.Monoisotopic) / MassIdPrecision);
            // With no name given, the name has the form "CustomFormula (formula string)".
            // ModificationSetId is a constant-valued override, so it can be read here inside the
            // constructor.
            Name = name ?? ModificationSetId + " (" + CustomFormula.GetChemicalFormulaString() + ")";
            AllowedResidueSymbols = allowedResidueSymbols;
        }

        protected override IModificationType GetModificationType() => CustomModificationType;

        /// <summary>
        /// Replaces the base class's throwing ModificationId with the value stored by the
        /// constructor.
        /// </summary>
        public override int ModificationId { get; }

        public override string ModificationSetId => "CustomFormula";

        public static CustomFormulaModification CreateFromFeature(IProteinFeature feature, IElementProvider elementProvider) => 
            new CustomFormulaModification(ChemicalFormula.ParseString(feature.ReplacementSequence.AsSpan(), elementProvider), feature.Description);

        /// <summary>
        /// Passes the current formula, name and residue set to a new instance, so the id is
        /// recomputed from the same mass.
        /// </summary>
        public IModification Clone() => new CustomFormulaModification(CustomFormula, Name, AllowedResidueSymbols);

        public ChemicalFormula CustomFormula { get; private set; }

        public override double GetDeltaMass(MassType massType) => CustomFormula.GetMass(massType);

        public override string Name { get; }

        public override ChemicalFormula GetChemicalFormula() => CustomFormula;

    }
}
