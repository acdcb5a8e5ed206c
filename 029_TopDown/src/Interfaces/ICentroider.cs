/*
 * Contract for turning an m/z spectrum into centroided peaks, or into one peak.
 */
using TopDown.Deconvolution;

namespace TopDown.Interfaces
{
	public interface ICentroider
	{
	    IMzSpectrum CalculateCentroidData(IMzSpectrum mzIntensityData, Tolerance mzTolerance = null);
	    Peak FindCentroid(IMzSpectrum mzIntensityData);
	}
}
