/*
 * Adds baseline, resolution, noise, score and merged-point-count arrays to m/z and intensity data,
 * and returns a Peak at an index.
 */
using TopDown.Deconvolution;

namespace TopDown.Interfaces
{
	public interface IMzSpectrum : IMzIntensityData
	{
		double[] Baseline { get; }
		double[] Resolution { get; }
		double[] Noise { get; }
		double[] Score { get; }
		int[] NumPointsMerged { get; }

		Peak GetPeakAtIndex(int index);
	}
}
