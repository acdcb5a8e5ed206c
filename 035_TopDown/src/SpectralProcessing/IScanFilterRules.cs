/*
 * Defines a scan filter that can be compared and equated with other filters and with individual
 * scans. It can also test single scans or filter whole collections of them.
 */
namespace TopDown.SpectralProcessing;

public interface IScanFilterRules : IComparable<IScanInfo>, IEquatable<IScanInfo>, IComparable<IScanFilterRules>, IEquatable<IScanFilterRules>, IComparable
{
	#region Instance Properties

	/// <summary>
	/// Most criteria are nullable, while Level and IsNegativeMode always carry a value.
	/// </summary>
	public DetectionType? DetectionType { get; }

	public Range? MzRange { get; }

	public int Level { get; }

	public IList<IScanFilterPrecursor>Precursors { get; }

	public ScanMode? ScanMode { get; }

	public double? CompensationVoltage { get; }

	public double? SourceFragmentationEnergy { get; }

	public PeakDataType? PeakDataType { get; }

	public bool IsNegativeMode { get; }

	#endregion

	#region Instance Methods

	/// <summary>
	/// PassesFilter tests one scan, and FilterScans applies the filter across a collection.
	/// </summary>
	public bool PassesFilter(IScanInfo scanInfo);

	public ICollection<IScanInfo> FilterScans(ICollection<IScanInfo> scans);

	#endregion
}
