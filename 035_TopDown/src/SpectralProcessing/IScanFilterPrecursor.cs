/*
 * Holds the precursor criteria of a scan filter: target m/z, fragmentation method id, and optional
 * collision energy and reaction time.
 */
namespace TopDown.SpectralProcessing;

public interface IScanFilterPrecursor
{
	#region Instance Properties

	public double? CollisionEnergy { get; }

	public string FragmentationMethodId { get; }

	public double TargetMz { get; }

	public double? ReactionTime { get; }

	#endregion
}
