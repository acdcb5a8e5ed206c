namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// Profile (continuum) spectrum: sampled m/z and intensity points with the acquisition m/z
    /// limits and the sampled noise of the scan.
    /// </summary>
    public interface IProfileSpectrum : IMzSpectrum
    {
    }
}
