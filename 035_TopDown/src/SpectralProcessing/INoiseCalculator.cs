/*
 * Computes sampled noise from mz-intensity data or from two arrays of m/z and intensity values,
 * optionally limited to startMz through endMz.
 */
using TopDown.MassSpectrometry;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.SpectralProcessing;

public interface INoiseCalculator
{
	public ISampledNoise CalculateNoise(IMzIntensityData spectrum);
	public ISampledNoise CalculateNoise(double[] mz, double[] intensity);
	public ISampledNoise CalculateNoise(double[] mz, double[] intensity, double startMz, double endMz);
}
