/*
 * Declares an asynchronous, disposable reader over one instrument data file. It extends the base
 * reader with the acquisition date, scan filter discovery, streamed scan headers and spectra,
 * chromatograms, and spectral averaging. Scan and chromatogram queries take an optional scan
 * filter that defaults to null. Every method accepts a cancellation token.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing;

/// <summary>
/// Because it extends IDisposable, the caller owns the instance and should dispose it when
/// finished.
/// </summary>
public interface IInstrumentDataFileReaderExtended : IInstrumentDataFileReader, IDisposable
{
	#region Instance Methods

	public Task<DateTime?> GetDateAcquired(CancellationToken token = default);

	/// <summary>
	/// Both tolerances default to null. The returned filters have the IScanFilterRules type taken
	/// by the scan, chromatogram and averaging queries below.
	/// </summary>
	public Task<ICollection<IScanFilterRules>> GetScanFilters(ITolerance precursorTolerance = null, ITolerance otherTolerances = null, CancellationToken cancellationToken = default);
	public IAsyncEnumerable<IScanInfo> GetScanInfos(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default);

	public IAsyncEnumerable<CentroidScanInfo> GetCentroidScans(IScanFilterRules scanFilter = null,
																CancellationToken cancellationToken = default);

	public IAsyncEnumerable<ProfileScanInfo> GetProfileScans(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default);

	public Task<ITimeScanIntensityData> GetBasePeakChromatogram(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default);
	public Task<ITimeScanIntensityData> GetTotalIonChromatogram(IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default);
	public Task<ITimeScanIntensityData> GetSelectedIonChromatogram(Range<double> mzRange, IScanFilterRules scanFilter = null, CancellationToken cancellationToken = default);

	/// <summary>
	/// Three overload pairs average scans into a profile or a centroid spectrum: by explicit scan
	/// indexes, by scans matching a filter, or by a retention time window from rtStart to rtEnd.
	/// </summary>
	public Task<IProfileSpectrum> AverageProfile(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default);
	public Task<ICentroidSpectrum> AverageCentroid(IEnumerable<int> scanIndexes, CancellationToken cancellationToken = default);

	public Task<IProfileSpectrum> AverageProfile(IScanFilterRules scanFilter, CancellationToken cancellationToken = default);
	public Task<ICentroidSpectrum> AverageCentroid(IScanFilterRules scanFilter, CancellationToken cancellationToken = default);

	public Task<IProfileSpectrum> AverageProfile(double rtStart, double rtEnd, CancellationToken cancellationToken = default);
	public Task<ICentroidSpectrum> AverageCentroid(double rtStart, double rtEnd, CancellationToken cancellationToken = default);
	#endregion
}
