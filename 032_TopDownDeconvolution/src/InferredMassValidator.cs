/*
 * Scores a neutral mass by validating a full copy of the centroid spectrum against an averagine
 * isotopic distribution computed for that mass, then writes the validator's score onto the
 * NeutralMass object.
 */
using TopDown.Chemistry;
using TopDown.InstrumentData;

namespace TopDown.Deconvolution
{
    public class InferredMassValidator
    {
        private void ValidateNeutralMass(NeutralMass neutralMass, ICentroidSpectrum mzSpectrum, IElementProvider elementProvider, double firstMz, double lastMz)
        {
            var validator = new IsotopicDistributionQualityValidator();
            var parameters = new IsotopicValidationParameters(8, 2, 100, 0.35);
            var isoCalc = new Mercury7(1e-26);
            var theoreticalPeakList = isoCalc.GetAveragineDistribution(neutralMass.Mass, elementProvider);
            var cloneSpectrum = mzSpectrum.GetFullCentroidData();
            var result = validator.Validate(cloneSpectrum, theoreticalPeakList, parameters);
            neutralMass.Score = result.Score;
        }
    }
}
