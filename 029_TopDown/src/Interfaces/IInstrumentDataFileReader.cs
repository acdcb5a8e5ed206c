using System;
using TopDown.InstrumentData;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Reads in an instrument data file.
    /// </summary>
    public interface IInstrumentDataFileReader : IDisposable
    {
        /// <summary>
        /// Gets the first scan number.
        /// </summary>
        /// <value>
        /// The first scan number.
        /// </value>
        int FirstScanNumber { get; }
        /// <summary>
        /// Gets the last scan number.
        /// </summary>
        /// <value>
        /// The last scan number.
        /// </value>
        int LastScanNumber { get; }
        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        string FilePath { get; }

        /// <summary>
        /// Gets the isolation window width.
        /// </summary>
        double GetIsolationWindowWidth();
        /// <summary>
        /// Scan lookups take an index, while GetScanData takes a scan number.
        /// </summary>
        bool ContainsScan(int index);
        ScanInfo GetScanInfo(int index);
        /// <summary>
        /// Returns the scan in the requested profile or centroid form.
        /// </summary>
        IMzSpectrum GetScanData(int scanNumber, PeakDataType peakDataType);
        InstrumentDataType DetectInstrumentDataMethod();
        /// <summary>
        /// Returns the data file together with its scan headers.
        /// </summary>
        DataFile GetDataFileAndScanHeaders();
        /// <summary>
        /// The reader is also IDisposable.
        /// </summary>
        void Close();
    }
}
