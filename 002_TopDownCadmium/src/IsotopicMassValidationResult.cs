using TopDownProteomics.MassSpectrometry;

namespace TopDown.Cadmium;

/// <summary>
/// How well one isotopic distribution fits the spectrum: the fit's scale and scores, the summed
/// intensity, its signal to noise and the mean m/z error of the matched peaks.
/// </summary>
public class IsotopicMassValidationResult
{
    public IIsotopicDistribution IsotopicDistribution { get; init; }
    public double FitScalar { get; init; }
    public double FitScore { get; init; }
    public double BestScore { get; init; }
    public double SumIntensity { get; init; }
    public double SignaltoNoise { get; init; }
    public double AverageMzError { get; init; }
}
