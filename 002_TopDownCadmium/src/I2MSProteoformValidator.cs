/*
 * Screens candidate proteoforms against an observed centroid spectrum. Each candidate is an
 * isotopic distribution, either generated from a fragment's chemical formula by the injected
 * IIsotopicDistributionGenerator or supplied directly. The distribution is scored by the injected
 * II2MSIsotopicDistributionQualityValidator against the spectrum's full centroid data. A match is
 * kept only when the validator returns a result whose signal-to-noise and best score both reach
 * the given minimums. Each kept match is wrapped in an I2MSProteoformValidatorResult.
 */
using System.Collections.Generic;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Tools;

namespace TopDown.Cadmium
{
    public class I2MSProteoformValidator
    {
        private II2MSIsotopicDistributionQualityValidator _distributionQualityValidator;
        private IIsotopicDistributionGenerator _distributionGenerator;

        public I2MSProteoformValidator(II2MSIsotopicDistributionQualityValidator distributionQualityValidator, IIsotopicDistributionGenerator distributionGenerator)
        {
            _distributionQualityValidator = distributionQualityValidator;
            _distributionGenerator = distributionGenerator;
        }

        /// <summary>
        /// Full centroid data is fetched once and reused for every fragment. Both thresholds are
        /// inclusive, so a BestScore of exactly 0.4 passes the default. The filter uses BestScore,
        /// which the result class exposes as OriginalScore rather than Score. An empty fragment
        /// collection returns an empty list.
        /// </summary>
        public IList<I2MSProteoformValidatorResult> Validate(ICentroidSpectrum spectrum, ICollection<TheoreticalChemicalFragment> theoreticalChemicalFragments, double minimumRequiredScore = 0.4, double minimumSignalToNoise = 1.0)
        {
            IList<I2MSProteoformValidatorResult> results = new List<I2MSProteoformValidatorResult>();
            ICentroidSpectrumFullData spec = spectrum.GetFullCentroidData();

            foreach (TheoreticalChemicalFragment chemicalFragment in theoreticalChemicalFragments)
            {
                IsotopicMassValidationResult result = _distributionQualityValidator.ValidateMass(spec, _distributionGenerator.GenerateIsotopicDistribution(chemicalFragment.ChemicalFormula));

                // A null result means the validator gave no match, and the fragment is dropped
                // without error.
                if (result != null)
                {
                    if (result.SignaltoNoise >= minimumSignalToNoise)
                    {
                        if (result.BestScore >= minimumRequiredScore)
                        {
                            I2MSProteoformValidatorResult i2msResult = new I2MSProteoformValidatorResult(chemicalFragment, result);
                            results.Add(i2msResult);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Single-distribution variant with the same null and inclusive-threshold checks; the list
        /// it returns holds zero or one entry.
        /// </summary>
        public IList<I2MSProteoformValidatorResult> Validate(ICentroidSpectrum spectrum, IIsotopicDistribution isotopicDistribution, double minimumRequiredScore = 0.4, double minimumSignalToNoise = 1.0)
        {
            IList<I2MSProteoformValidatorResult> results = new List<I2MSProteoformValidatorResult>();
            ICentroidSpectrumFullData spec = spectrum.GetFullCentroidData();
            IsotopicMassValidationResult result = _distributionQualityValidator.ValidateMass(spec, isotopicDistribution);

            if (result != null)
            {
                if (result.SignaltoNoise >= minimumSignalToNoise)
                {
                    if (result.BestScore >= minimumRequiredScore)
                    {
                        I2MSProteoformValidatorResult i2msResult = new I2MSProteoformValidatorResult(isotopicDistribution, result);
                        results.Add(i2msResult);
                    }
                }
            }

            return results;
        }
    }
}
