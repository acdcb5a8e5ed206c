/*
 * Grows modified forms of a proteoform by checking each against an MS1 centroid spectrum. A form's
 * chemical formula yields a theoretical isotopic distribution, which the validator scores against
 * the spectrum. A form that scores above the minimum and holds fewer than maxMods modifications is
 * recorded; then every candidate modification is added to it in turn, and each new form is checked
 * the same way. A form that fails stops its branch. One entry point yields results lazily; the
 * other fills a list and skips forms already recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDownProteomics.Tools;
using TopDown.SpectralProcessing.IsotopicValidation;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Search.SearchV3
{
    public class MS1PTMFinder
    {
        private ICoreInformationProvider _coreInformationProvider;
        private IIsotopicDistributionQualityValidator _isotopicDistributionQualityValidator;
        private IIsotopicDistributionGenerator _isotopicDistributionGenerator;
        private double _minScore;

        public MS1PTMFinder(ICoreInformationProvider coreInformationProvider, IIsotopicDistributionQualityValidator isotopicDistributionQualityValidator, IIsotopicDistributionGenerator isotopicDistributionGenerator, double minScore)
        {
            _coreInformationProvider = coreInformationProvider;
            _isotopicDistributionQualityValidator = isotopicDistributionQualityValidator;
            _isotopicDistributionGenerator = isotopicDistributionGenerator;
            _minScore = minScore;
        }

        /// <summary>
        /// Runs lazily and depth-first: nothing runs until enumerated. There is no duplicate check,
        /// so a form reachable by several paths of modification choices is checked and yielded once
        /// per path.
        /// </summary>
        public IEnumerable<MS1PTMFinderResult> FindModifiedForms(IAmbiguousProteoform ambiguousProteoform, IEnumerable<IModification> modifications, MassSpectrometry.ICentroidSpectrum spectrum, int maxMods)
        {
            var centroidSpectrumFullData = spectrum.GetFullCentroidData();
            var res = CheckForForm(ambiguousProteoform, centroidSpectrumFullData);

            if (res != null && res.Score > _minScore)
            {
                // A null modification list passes regardless of maxMods. With maxMods 2, forms
                // with zero or one modification are yielded and extended, while a form carrying
                // two is checked but dropped.
                if (ambiguousProteoform.Modifications == null || ambiguousProteoform.Modifications?.Count < maxMods)
                {
                    yield return new MS1PTMFinderResult(ambiguousProteoform, res);

                    foreach (var modToTry in modifications)
                    {
                        var newProteo = new ModifiedAmbiguousProteoform(ambiguousProteoform, modToTry, modToTry.GetChemicalFormula());
                        foreach (var result in FindModifiedForms(newProteo, modifications, spectrum, maxMods))
                        {
                            yield return result;
                        }
                    }
                }
            }
        }

        public void FindModifiedFormsNoYield(IAmbiguousProteoform ambiguousProteoform, List<MS1PTMFinderResult> results, IEnumerable<IModification> modifications, MassSpectrometry.ICentroidSpectrum spectrum, int maxMods)
        {
            var centroidSpectrumFullData = spectrum.GetFullCentroidData();
            var res = CheckForForm(ambiguousProteoform, centroidSpectrumFullData);

            if (res != null && res.Score > _minScore)
            {
                if (ambiguousProteoform.Modifications == null || ambiguousProteoform.Modifications?.Count < maxMods)
                {
                    var modifiedAmbiguousProteoform = ambiguousProteoform as ModifiedAmbiguousProteoform;
                    // Recorded results that hold a plain, unmodified proteoform never count as
                    // matches in this check.
                    var hash = modifiedAmbiguousProteoform != null ? modifiedAmbiguousProteoform.GetModHash() : "";
                    bool exists = results.Any(x => x.AmbiguousProteoform is ModifiedAmbiguousProteoform ap ? ap.GetModHash() == hash : false);
                    // A form whose hash is already recorded is skipped with its whole branch,
                    // since that branch was explored when the form was first added.
                    if (!exists)
                    {
                        // Added before recursing, so that descendants see it in the duplicate
                        // check.
                        results.Add(new MS1PTMFinderResult(ambiguousProteoform, res));
                        foreach (var modToTry in modifications)
                        {
                            var newProteo = new ModifiedAmbiguousProteoform(ambiguousProteoform, modToTry, modToTry.GetChemicalFormula());
                            FindModifiedFormsNoYield(newProteo, results, modifications, spectrum, maxMods);
                        }
                    }
                }
            }
        }

        private INeutralMassValidationResult CheckForForm(IAmbiguousProteoform ambiguousProteoform, MassSpectrometry.ICentroidSpectrumFullData centroidSpectrumFullData)
        {
            var isotopicDistribution = _isotopicDistributionGenerator.GenerateIsotopicDistribution(ambiguousProteoform.ChemicalFormula);

            return _isotopicDistributionQualityValidator.Validate(centroidSpectrumFullData, isotopicDistribution, 3, 30);
        }

        /// <summary>
        /// Pairs the form that passed with the validator's result, which carries its score.
        /// </summary>
        public record MS1PTMFinderResult(IAmbiguousProteoform AmbiguousProteoform, INeutralMassValidationResult NeutralMassValidationResult)
        {

        }
    }
}
