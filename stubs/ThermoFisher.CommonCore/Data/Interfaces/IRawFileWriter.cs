// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Writes the file-level parts of a raw file; devices are added by device writers on the same file.</summary>
    public interface IRawFileWriter : IDisposable
    {
        string RawFileName { get; }
        bool IsError { get; }
        string ErrorMessage { get; }
        bool UpdateFileHeader(FileHeader fileHeader);
        bool UpdateSequenceRow(SampleInformation sampleInformation);
        bool UpdateUserLabels(string[] userLabels);
        /// <summary>Stores the method text file with the names of the instruments it is for.</summary>
        bool StoreInstrumentMethod(string methodFilePath, string[] instrumentNames, string[] instrumentFriendlyNames, bool replace);
        /// <summary>Takes in the devices that device writers have added to the file.</summary>
        bool RefreshViewOfFile();
        /// <summary>Writes the file; partFileSave true keeps it marked as still in acquisition.</summary>
        bool SaveRawFile(bool partFileSave);
    }
}
