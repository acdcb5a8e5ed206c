/*
 * Keeps a running mean of the spectrum's intensities, updated as avg = (x + i·avg)/(i + 1); after
 * values 2 and 4 it is 3.
 */
using TopDown.Interfaces;

namespace TopDown.Deconvolution
{
    public class CumulativeAverageNoiseCalculator : INoiseCalculator
    {
        public void CalculateAndSetNoise(IMzSpectrum mzIntensityData)
        {
            double avg = 0;
            var intensities = mzIntensityData.GetIntensity();
            for (var i = 0; i < mzIntensityData.Length; i++) avg = (intensities[i] + i * avg) / (i + 1);
        }
    }
}
