namespace TopDown.SpectralProcessing;

public interface ISpectrumSummary
{
	#region Instance Properties

	public int Id { get; }
	public int Level { get; }
	public string FragmentationMethodId { get; }
	public DetectionType DetectionType { get; }
	/// <summary>
	/// One summary can cover several scan headers.
	/// </summary>
	public ICollection<IScanInfo> ScanHeaders { get; }

	#endregion
}
