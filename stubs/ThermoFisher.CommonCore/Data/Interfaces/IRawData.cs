// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Read access to a raw file: file and sample details, devices, and the selected device's scans and logs.</summary>
    public interface IRawData : IDisposable
    {
        string FileName { get; }
        bool IsOpen { get; }
        bool IsError { get; }
        string FileError { get; }
        bool InAcquisition { get; }
        DateTime CreationDate { get; }
        string CreatorId { get; }
        FileHeader FileHeader { get; }
        SampleInformation SampleInformation { get; }
        string[] UserLabel { get; }

        int InstrumentCount { get; }
        Device GetInstrumentType(int index);
        void SelectInstrument(Device instrumentType, int instrumentIndex);
        InstrumentSelection SelectedInstrument { get; }
        bool HasMsData { get; }
        InstrumentData GetInstrumentData();

        IRunHeader RunHeader { get; }
        IRunHeader RunHeaderEx { get; }

        ScanStatistics GetScanStatsForScanNumber(int scanNumber);
        IScanEvent GetScanEventForScanNumber(int scanNumber);
        IScanFilter GetFilterForScanNumber(int scanNumber);
        SegmentedScan GetSegmentedScanFromScanNumber(int scanNumber, ScanStatistics stats);
        CentroidStream GetCentroidStream(int scanNumber, bool includeReferenceAndExceptionPeaks);
        IAdvancedPacketData GetAdvancedPacketData(int scanNumber);
        double RetentionTimeFromScanNumber(int scanNumber);
        int ScanNumberFromRetentionTime(double time);

        HeaderItem[] GetTrailerExtraHeaderInformation();
        object[] GetTrailerExtraValues(int scanNumber);
        LogEntry GetTrailerExtraInformation(int scanNumber);
        HeaderItem[] GetStatusLogHeaderInformation();
        IStatusLogEntry GetStatusLogEntry(int index);
        IStatusLogEntry GetStatusLogEntry(double retentionTime);
        HeaderItem[] GetTuneDataHeaderInformation();
        object[] GetTuneDataValues(int index);
        IErrorLogEntry GetErrorLogItem(int index);

        IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int startScan, int endScan, MassOptions toleranceOptions = null);

        bool HasInstrumentMethod { get; }
        string GetInstrumentMethod(int index);
        bool ExportInstrumentMethod(string methodFilePath, bool forceOverwrite);
        string[] GetAllInstrumentNamesFromInstrumentMethod();
        string[] GetAllInstrumentFriendlyNamesFromInstrumentMethod();

        /// <summary>Reads the file again (to see what a writer has saved since).</summary>
        bool RefreshViewOfFile();
    }
}
