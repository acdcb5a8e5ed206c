/*
 * Declares a disposable reader of an instrument data file that exposes the first and last scan
 * numbers and the file path. For each scan it loads, asynchronously, the isolation width, the scan
 * info, and profile or centroid data, either alone or paired with the scan info as ProfileScanInfo
 * or CentroidScanInfo.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TopDown.MassSpectrometry;

namespace TopDown.SpectralProcessing
{
    public interface IInstrumentDataFileReader : IDisposable
    {
        int FirstScanNumber { get; }

        int LastScanNumber { get; }

        string FilePath { get; }

        /// <summary>
        /// GetIsolationWindowWidth is the only method here that takes no cancellation token.
        /// </summary>
        Task<double> GetIsolationWindowWidth(int scanNumber);

        Task<IScanInfo> GetScanInfo(int scanNumber, CancellationToken cancellationToken = default);

        Task<IProfileSpectrum> GetProfileScanData(int scanNumber, CancellationToken cancellationToken = default);

        Task<ProfileScanInfo> GetProfileScanInfo(int scanNumber, CancellationToken cancellationToken = default);

        Task<ICentroidSpectrum> GetCentroidScanData(int scanNumber, CancellationToken cancellationToken = default);

        Task<CentroidScanInfo> GetCentroidScanInfo(int scanNumber, CancellationToken cancellationToken = default);
    }
}
