using TopDown.Tools;

namespace TopDown.Deconvolution
    {
    /// <summary>
    /// A Peak centroider.
    /// </summary>
    public class TopPeakCentroider : Centroider
        {
        /// <summary>
        /// The find centroid.
        /// </summary>
        /// <param name="mzIntensityData">
        /// The mz intensity data.
        /// </param>
        /// <returns>
        /// The <see cref="IPeak"/>.
        /// </returns>
        public override IPeak FindCentroid(IMzSpectrum mzIntensityData)
            {
            // The centroid is simply the most intense point, with no interpolation across the
            // peak.
            var maxIndex = mzIntensityData.GetIntensity().IndexOfMax(d => d);
            return new Peak(mzIntensityData.GetMz()[maxIndex], mzIntensityData.GetIntensity()[maxIndex]);
            }
        }
    }
