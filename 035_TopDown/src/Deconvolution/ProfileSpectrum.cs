using System;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// A profile (continuum) spectrum of the older deconvolution contracts.
    /// </summary>
    [Serializable]
    public class ProfileSpectrum : MzSpectrum, IProfileSpectrum
    {
        public ProfileSpectrum(double[] mz, double[] intensity, ISampledNoise sampledNoise = null)
            : base(mz, intensity, sampledNoise)
        {
        }
    }
}
