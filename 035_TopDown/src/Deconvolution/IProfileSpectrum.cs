namespace TopDown.Deconvolution
{
    /// <summary>
    /// Profile (continuum) spectrum of the older deconvolution contracts: m/z and intensity points
    /// with the noise sampled alongside.
    /// </summary>
    public interface IProfileSpectrum : IMzSpectrum
    {
    }
}
