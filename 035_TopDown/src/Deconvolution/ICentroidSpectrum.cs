/*
 * Adds resolution values and the full centroid data record to a spectrum.
 */
namespace TopDown.Deconvolution
{
    public interface ICentroidSpectrum : IMzSpectrum
    {
        double[] GetResolution();

        ICentroidSpectrumFullData GetFullCentroidData();
    }
}
