using TopDown.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.SpectralProcessing.IsotopicValidation
{
    /// <summary>
    /// Fits a neutral isotopic distribution to a centroid spectrum over a range of charges (a
    /// null bound leaves that end open) and scores how well the spectrum shows it.
    /// </summary>
    public interface IIsotopicDistributionQualityValidator
    {
        INeutralMassValidationResult Validate(ICentroidSpectrumFullData spectrum, IIsotopicDistribution isotopicDistribution, int? minCharge, int? maxCharge);
    }
}
