/*
 * Averages the scans that fall in an integer scan range and match a filter into one centroid or
 * profile spectrum. It can report progress as a double and honours cancellation.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing;

public interface IInstrumentSpectralAverager
{
	public Task<ICentroidSpectrum> AverageCentroid(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double> progress = null);
	public Task<IProfileSpectrum> AverageProfile(Range<int> scanRange, IScanFilterRules filter, CancellationToken cancellationToken = default, IProgress<double> progress = null);
}
