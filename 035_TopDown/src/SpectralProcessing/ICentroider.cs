using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing;

public interface ICentroider
{
	#region Public Methods

	/// <summary>
	/// One centroid per peak of the profile; a null tolerance lets every pair of neighbouring
	/// points belong to one peak, so only the shape of the signal splits the peaks.
	/// </summary>
	public ICentroidSpectrum CalculateCentroidData(IProfileSpectrum profileSpectrum, ITolerance mzTolerance = null);

	#endregion
}
