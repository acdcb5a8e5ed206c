// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Writes an MS device into a raw file: prepare once, then scans with their trailer rows, and logs.</summary>
    public interface IMassSpecDeviceWriter : IDeviceWriter
    {
        bool PrepareForRun(IInstrumentDataAccess instrumentData, IMassSpecGenericHeaders genericHeaders, IMassSpecRunHeaderInfo runHeaderInfo, IScanEvents scanEvents);
        bool WriteInstData(IMsInstrumentData data);
        bool WriteStatusLog(double retentionTime, object[] values);
        bool WriteTuneData(object[] values);
        bool WriteErrorLog(float retentionTime, string message);
        bool WriteTrailerExtraData(object[] values);
        /// <summary>A trailer row packed as bytes in the order and sizes of the trailer header's columns.</summary>
        bool WriteTrailerExtraData(byte[] packedValues);
    }
}
