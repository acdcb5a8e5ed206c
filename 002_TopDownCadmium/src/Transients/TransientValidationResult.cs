/*
 * Holds the counts and m/z range that ValidateTransients gathers from a directory.
 */
namespace TopDown.Cadmium.Transients;

public record TransientValidationResult(int ScanCount, long TotalPeakCount, double MinimumMz, double MaximumMz);
