/*
 * Declares the averaging of centroid spectra into a single spectrum, either at once from a
 * sequence or asynchronously from an async stream; both forms accept a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing
{
    public interface ICentroidAverager
    {
        ICentroidSpectrum Average(IEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default);

        Task<ICentroidSpectrum> Average(IAsyncEnumerable<ICentroidSpectrum> scanData, CancellationToken cancellationToken = default);
    }
}
