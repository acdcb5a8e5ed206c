/*
 * Records that pair a profile spectrum or a centroid spectrum with its scan info.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing
{
    public record ProfileScanInfo(
        IProfileSpectrum Spectrum,
        IScanInfo ScanInfo);

    public record CentroidScanInfo(
        ICentroidSpectrum Spectrum,
        IScanInfo ScanInfo);
}
