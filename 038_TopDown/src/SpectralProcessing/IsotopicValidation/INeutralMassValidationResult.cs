namespace TopDown.SpectralProcessing.IsotopicValidation
{
    /// <summary>
    /// How well a spectrum shows one neutral mass: its fit score (higher is better).
    /// </summary>
    public interface INeutralMassValidationResult
    {
        double Score { get; }
    }
}
