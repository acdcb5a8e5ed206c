namespace TopDown.Deconvolution
{
    /// <summary>
    /// Works out the noise of a spectrum and sets it on the spectrum.
    /// </summary>
    public interface INoiseCalculator
    {
        void CalculateAndSetNoise(IMzSpectrum mzIntensityData);
    }
}
