/*
 * Extends chromatogram data so that times, scans and intensities are readable as array properties.
 */
namespace TopDown.SpectralProcessing;

public interface ITimeScanIntensityFullData : ITimeScanIntensityData
{
	#region Instance Properties

	public double[] Times { get; }

	public int[] Scans { get; }

	public double[] Intensities { get; }

	#endregion
}
