/*
 * Represents a chromatogram trace as times, intensities and scan numbers. The first and last times
 * are always present, while the first and last scan numbers may be null.
 */
namespace TopDown.SpectralProcessing;

public interface ITimeScanIntensityData
{
	#region Instance Properties

	public double FirstTime { get; }

	public double LastTime { get; }

	public int? FirstScanNumber { get; }

	public int? LastScanNumber { get; }

	public double[] GetTimes();

	public double[] GetIntensities();

	public int[] GetScanNumbers();

	public int Length { get; }

	public ChromatogramTraceType TraceType { get; }

	#endregion

	#region Instance Methods

	/// <summary>
	/// Returns the trace with its times, scans and intensities exposed as array properties.
	/// </summary>
	public ITimeScanIntensityFullData GetFullData();

	#endregion
}
