/*
 * Presents one in-memory spectrum (profile, centroid or both) as a file with exactly one scan, so
 * file-based processing can run on it. The shorter constructors chain to the four-argument one,
 * which stores the spectra and the scan metadata. Each data or info request ignores the scan
 * number and returns the stored spectrum with that metadata. When the requested kind of spectrum
 * was not supplied, it throws the matching missing-spectrum exception.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing;

/// <summary>
///     Allows for the single spectrum read into this reader's constructor to be simulated as a data file
///     for methods that process files (such as MsPfindit). In addition, this reader provides basic implements
///     for the IInstrumentDataFileReader interface.
/// </summary>
public class SingleSpectrumFileReader : IInstrumentDataFileReader
{
    private readonly IProfileSpectrum? _profileSpectrum;

    private ICentroidSpectrum? _centroidSpectrum;

    public SingleSpectrumFileReader(IProfileSpectrum spectrum, string filePath) : this(spectrum, null, filePath)
    {
    }

    public SingleSpectrumFileReader(ICentroidSpectrum spectrum, string filePath) : this(null, spectrum, filePath)
    {
    }

    public SingleSpectrumFileReader(
        IProfileSpectrum? profileSpectrum,
        ICentroidSpectrum? centroidSpectrum,
        string filePath
    ) : this(profileSpectrum, centroidSpectrum, filePath, null)
    {
    }

    public SingleSpectrumFileReader(
        IProfileSpectrum? profileSpectrum,
        ICentroidSpectrum? centroidSpectrum,
        string filePath,
        IScanInfo? scanInfo
    )
    {
        _profileSpectrum = profileSpectrum;
        _centroidSpectrum = centroidSpectrum;
        FilePath = filePath;
        // With no metadata given, a default scan 1 at retention time 1.0 with level 1 is used,
        // which agrees with FirstScanNumber and LastScanNumber.
        ScanInfo = scanInfo ?? new ScanInfo(1, 1.0) {Level = 1};
    }

    public int FirstScanNumber => 1;

    public int LastScanNumber => 1;

    public string FilePath { get; }

    public IScanInfo ScanInfo { get; }

    /// <summary>
    /// Nothing to release, because the reader only holds references to the given spectra.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// The method is async with no await, so the missing-spectrum exception surfaces when the
    /// returned task is awaited. The cancellation token is unused.
    /// </summary>
    public async Task<ICentroidSpectrum> GetCentroidScanData(
        int scanNumber,
        CancellationToken cancellationToken = new()
    )
    {
        if (_centroidSpectrum == null) throw new NoCentroidSpectrumException(scanNumber);

        return _centroidSpectrum;
    }

    public async Task<CentroidScanInfo> GetCentroidScanInfo(
        int scanNumber,
        CancellationToken cancellationToken = new()
    )
    {
        if (_centroidSpectrum == null) throw new NoCentroidSpectrumException(scanNumber);

        // Pairs the stored centroid spectrum with the same ScanInfo that GetScanInfo returns.
        return new CentroidScanInfo(
            _centroidSpectrum,
            ScanInfo
        );
    }

    public async Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = new())
    {
        if (_profileSpectrum == null) throw new NoProfileSpectrumException(scanNumber);

        return _profileSpectrum;
    }

    public async Task<ProfileScanInfo> GetProfileScanInfo(
        int scanNumber,
        CancellationToken cancellationToken = new()
    )
    {
        if (_profileSpectrum == null) throw new NoProfileSpectrumException(scanNumber);

        return new ProfileScanInfo(
            _profileSpectrum,
            ScanInfo
        );
    }

    /// <summary>
    /// Returns the single ScanInfo for any scan number, including numbers other than 1.
    /// </summary>
    public async Task<IScanInfo?> GetScanInfo(int scanNumber, CancellationToken cancellationToken = new())
    {
        return ScanInfo;
    }

    async Task<double> IInstrumentDataFileReader.GetIsolationWindowWidth(int scanNumber)
    {
        // Always reports a width of zero, whatever the scan number.
        return 0;
    }
}
