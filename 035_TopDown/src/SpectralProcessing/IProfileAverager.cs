/*
 * Combines a sequence of profile spectra into one averaged profile spectrum. The sequence can be
 * read synchronously or awaited from an asynchronous stream.
 */
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing;

public interface IProfileAverager
{
	#region Public Methods

	public IProfileSpectrum Average(IEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default);

	public Task<IProfileSpectrum> Average(IAsyncEnumerable<IProfileSpectrum> scanData, CancellationToken cancellationToken = default);

	#endregion
}
