/*
 * Wraps a chemical formula, given directly or parsed from a protein feature's replacement text, as
 * a modification. Its mass delta is the formula's mass for the requested mass type, and its
 * display name joins the set id with the formula string.
 */
using TopDown.Proteomics;
using TopDown.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Annotator.Shared;

public class AnnotatorCustomFormulaModification : CustomModificationBase, IModification
{
    public AnnotatorCustomFormulaModification(ChemicalFormula formula) 
    {
        CustomFormula = formula;
    }

    public override string ModificationSetId => "CustomFormula";
    public static AnnotatorCustomFormulaModification CreateFromFeature(IProteinFeature feature, IElementProvider elementProvider)
    {
        // The feature's ReplacementSequence is read as formula text using the supplied element
        // provider.
        return new AnnotatorCustomFormulaModification(ChemicalFormula.ParseString(feature.ReplacementSequence.AsSpan(), elementProvider));
    }

    public IModification Clone()
    {
        // The copy is a CustomFormulaModification built from this formula, not an instance of this
        // class.
        return new CustomFormulaModification(CustomFormula, null, null);
    }
    /// <summary>
    /// Throws if the formula cannot be rendered as a string, so reading Name throws too.
    /// </summary>
    public string Formula => CustomFormula.GetChemicalFormulaString() ?? throw new Exception("Can't create string of formula." );

    public ChemicalFormula CustomFormula { get; private set; }

    public override ChemicalFormula GetChemicalFormula()
    {
        return CustomFormula;
    }

    public override double GetDeltaMass(MassType massType)
    {
        return CustomFormula.GetMass(massType);
    }

    protected override IModificationType GetModificationType()
    {
        return new ModificationType(0, "Custom Formula", "ffa500");
    }

    /// <summary>
    /// For example, a formula rendered as "C2H4" gives "CustomFormula (C2H4)".
    /// </summary>
    public override string Name => this.ModificationSetId + " (" + Formula + ")";
}
