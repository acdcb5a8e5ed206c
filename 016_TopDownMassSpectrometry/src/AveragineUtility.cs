using TopDown.Tools;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// Provides utility methods for working with averagine-based isotopic distributions.
    /// </summary>
    public static class AveragineUtility
    {
        /// <summary>
        /// Generates an isotopic distribution based on an averagine model for a given mass.
        /// </summary>
        /// <param name="generator">The isotopic distribution generator.</param>
        /// <param name="mass">The mass for which to generate the distribution.</param>
        /// <param name="elementProvider">The element provider.</param>
        /// <returns>An isotopic distribution based on the averagine model.</returns>
        public static IIsotopicDistribution GetAveragineDistribution(this IIsotopicDistributionGenerator generator, double mass, IElementProvider elementProvider)
        {
            // Below 20 the pattern is returned empty, with the mass kept, rather than being built
            // from a formula of almost no atoms.
            if (mass < 20)
                return new IsotopicDistribution(mass, Array.Empty<double>(), Array.Empty<double>());

            // Element counts are rounded to whole atoms, so the formula's mass differs slightly
            // from the request; the shift below absorbs that difference.
            var formula = CreateRoundedChemicalFormulaFromAveragine(mass, elementProvider);
            var distribution = generator.GenerateIsotopicDistribution(formula);
            var deltaMass = distribution.MonoisotopicMass - mass;

            // Shifting every peak by the same delta keeps the generated spacing and places the
            // first peak exactly at the requested mass. For example, if the rounded formula's
            // monoisotopic mass is 10001.2 and the request is 10000.0, every peak moves down by
            // 1.2.
            for (int i = 0; i < distribution.Length; i++)
                distribution.Masses[i] -= deltaMass;

            return new IsotopicDistribution(mass, distribution.Masses, distribution.Intensities);
        }

        /// <summary>
        /// Generates a charged isotopic distribution based on an averagine model for a given mass and charge.
        /// </summary>
        /// <param name="generator">The isotopic distribution generator.</param>
        /// <param name="mass">The mass for which to generate the distribution.</param>
        /// <param name="charge">The charge state.</param>
        /// <param name="elementProvider">The element provider.</param>
        /// <returns>A charged isotopic distribution based on the averagine model.</returns>
        public static IChargedIsotopicDistribution GetAveragineDistribution(this IIsotopicDistributionGenerator generator, double mass, int charge, IElementProvider elementProvider)
        {
            if (mass < 20)
                return new ChargedIsotopicDistribution(mass, Array.Empty<double>(), Array.Empty<double>(), charge);

            var formula = CreateRoundedChemicalFormulaFromAveragine(mass, elementProvider);
            var distribution = generator.GenerateChargedIsotopicDistribution(formula, charge);

            // The shift is done in m/z because the charged distribution is stored as m/z values.
            // The target m/z uses the same charge carrier as the generated pattern so the two are
            // comparable.
            var mz = mass.ConvertMassToMz(charge, distribution.ChargeCarrier);
            var deltaMz = distribution.MonoisotopicMz - mz;
            // The requested mass is kept as the monoisotopic mass because the first peak is
            // shifted onto it.
            var newMass = mass; // Recalculating mass should be unnecessary (assuming monoisotopic).

            var masses = distribution.GetMz();
            for (int i = 0; i < distribution.Length; i++)
                masses[i] -= deltaMz;

            return new ChargedIsotopicDistribution(newMass, masses, distribution.GetIntensity(), charge, distribution.ChargeCarrier);
        }


        /// <summary>
        /// Creates a rounded chemical formula based on an averagine model for a given mass.
        /// </summary>
        /// <remarks>Averagine is actually based on a molecule with mass 111.1253. Therfore, 111.1253 is used in the conversion.</remarks>
        /// <param name="mass">The mass for which to create the formula.</param>
        /// <param name="elementProvider">The element provider.</param>
        /// <returns>The chemical formula.</returns>
        public static ChemicalFormula CreateRoundedChemicalFormulaFromAveragine(double mass, IElementProvider elementProvider)
        {
            // Scales the averagine unit to the requested mass. For example, mass 11112.53 gives a
            // factor of 100, so about 494 C, 776 H, 136 N, 148 O and 4 S.
            var factor = mass / 111.1253; // Averagine molecule has mass 111.1253.

            var elCount = new List<EntityCardinality<IElement>>(5)
            {
                new(elementProvider.GetElement("C"), (int)Math.Round(4.9384 * factor)),
                new(elementProvider.GetElement("H"), (int)Math.Round(7.7583 * factor)),
                new(elementProvider.GetElement("N"), (int)Math.Round(1.3577 * factor)),
                new(elementProvider.GetElement("O"), (int)Math.Round(1.4773 * factor)),
                new(elementProvider.GetElement("S"), (int)Math.Round(0.0417 * factor))
            };

            return new ChemicalFormula(elCount);
        }
    }
}
