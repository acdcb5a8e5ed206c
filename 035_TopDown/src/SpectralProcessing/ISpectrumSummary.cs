/*
 * Summarizes one spectrum by id, MS level, fragmentation method and detection type, together with
 * its scan header summaries.
 */
namespace TopDown.InstrumentData;

public interface ISpectrumSummary
{
	#region Instance Properties

	public int Id { get; }
	public int Level { get; }
	public string FragmentationMethodId { get; }
	public DetectionType DetectionType { get; }
	public ICollection<IScanHeaderSummary> ScanHeaders { get; }

	#endregion
}
