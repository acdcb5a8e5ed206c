/*
 * A record of a scan's m/z range and its kept and total peak counts.
 */
namespace TopDown.Cadmium.Transients;

public record TransientSummary(float MinMz, float MaxMz, int PeakCount, int UnfilteredPeakCount);
