/*
 * Reads one instrument data file: its scan number range, path and acquisition date, per-scan info,
 * profile or centroid data for a scan, the isolation window width and the acquisition method.
 * Readers are both disposable and closable.
 */
using System;
using TopDown.Deconvolution;

namespace TopDown.InstrumentData
{
    public interface IInstrumentDataFileReader : IDisposable
    {
        int FirstScanNumber { get; }
        int LastScanNumber { get; }

        string FilePath { get; }
        DateTime DateAcquired { get; }

        double GetIsolationWindowWidth();

        bool ContainsScan(int scanNumber);
     
        IScanInfo GetScanInfo(int scanNumber);

        IProfileSpectrum GetProfileScanData(int scanNumber);

        ICentroidSpectrum GetCentroidScanData(int scanNumber);

        InstrumentDataType DetectInstrumentDataMethod();

        void Close();

    }
}
