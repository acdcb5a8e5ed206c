/*
 * Describes the header of one acquired scan. It covers detection and peak data types, MS level,
 * precursors, resolution, retention time, scan number, optional m/z bounds, compensation voltage
 * and polarity.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing;

public interface IScanInfo
{
	#region Instance Properties

	public DetectionType DetectionType { get; }
	public PeakDataType PeakDataType { get; }
	public double? EndMz { get; }
	public int Level { get; }
	public ICollection<IScanPrecursor> Precursors { get; }
	public double Resolution { get; }
	public double? RetentionTime { get; }
	public int ScanNumber { get; }
	public ScanMode ScanMode { get; }

	public double? StartMz { get; }

	/// <summary>
	/// MzRanges is the only property with a setter, so callers can replace it after the scan is
	/// built.
	/// </summary>
	public ICollection<Range>MzRanges { get; set; }

	public double CompensationVoltage { get; }

	public double? SourceFragmentationEnergy { get; }

	public bool IsNegativeMode { get; }

	#endregion
}
