/*
 * Exposes one peak as a read-only mass and intensity pair.
 */
namespace TopDown.SpectralProcessing;

public interface IMassIntensityPair
{
	#region Instance Properties

	public double Mass { get; }
	public double Intensity { get; }

	#endregion
}
