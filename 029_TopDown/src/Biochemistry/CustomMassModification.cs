/*
 * Represents a modification known only by a mass shift, with no formula behind it. The id is the
 * delta counted in steps of 0.0001 and rounded, and the default name shows the signed delta.
 * GetChemicalFormula throws NotSupportedException, so code that needs a formula cannot take this
 * type. One example is the Modification copy constructor, which calls GetChemicalFormula.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TopDown.Proteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;


namespace TopDown.Biochemistry
{
    public class CustomMassModification : CustomModificationBase, IModification, IModificationIdentifier
    {
        public const double MassIdPrecision = 0.0001;

        private static readonly IModificationType CustomModificationType = new ModificationType(TopDown.Biochemistry.ModificationType.Custom, "Custom Mass", CustomModificationColor);

        public CustomMassModification(double deltaMass, string name = null, ICollection<char> allowedResidueSymbols = null)
        {
            DeltaMass = deltaMass;
            // Example: 42.0106 gives 420106, and -18.0106 gives -180106.
            ModificationId = (int)Math.Round(deltaMass / MassIdPrecision);
            // The format has three sections: positive, negative and zero. For example, 42.0106
            // gives "CustomMass (+42.011)", 1234.5 gives "(+1,234.500)" and 0 gives "(0)".
            // Separators follow the current culture.
            Name = name ?? $"{ModificationSetId} ({DeltaMass:+#,#.000;-#,#.000;0})";
            AllowedResidueSymbols = allowedResidueSymbols;
        }

        protected override IModificationType GetModificationType() => CustomModificationType;

        public override string ModificationSetId => "CustomMass";

        public override int ModificationId { get; }

        public static CustomMassModification CreateFromFeature(IProteinFeature feature)
        {
            // The parse uses the invariant culture. Text that does not parse throws TopDownException
            // quoting that text.
            if (double.TryParse(feature.ReplacementSequence, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var customMassDelta))
                return new CustomMassModification(customMassDelta, feature.Description);

            throw new TopDownException($"Could not parse '{feature.ReplacementSequence}' to a custom mass.");
        }

        public IModification Clone() => new CustomMassModification(DeltaMass, Name, AllowedResidueSymbols);

        /// <summary>
        /// With no formula, the monoisotopic and average requests both return the same stored
        /// delta.
        /// </summary>
        public override double GetDeltaMass(MassType massType) => DeltaMass;

        public override ChemicalFormula GetChemicalFormula()
        {
            throw new NotSupportedException("A custom mass modification has no chemical formula.");
        }

        public override string Name { get; }

        public double DeltaMass { get; }

    }
}
