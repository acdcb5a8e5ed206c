/*
 * Validates an isotopic distribution against a centroid spectrum and returns a mass validation
 * result.
 */
using TopDown.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium;

public interface II2MSIsotopicDistributionQualityValidator
{
    IsotopicMassValidationResult ValidateMass(ICentroidSpectrumFullData spectrum, IIsotopicDistribution isotopicDistribution);
}
