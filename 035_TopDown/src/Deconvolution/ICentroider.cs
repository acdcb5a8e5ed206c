/*
 * Converts profile spectra to centroids, optionally within an m/z tolerance, and finds single
 * peaks.
 */
namespace TopDown.Deconvolution
{
    public interface ICentroider
    {
        ICentroidSpectrum CalculateCentroidData(IProfileSpectrum mzIntensityData, ITolerance mzTolerance = null);

        IPeak FindCentroid(IMzSpectrum mzIntensityData);
    }
}
