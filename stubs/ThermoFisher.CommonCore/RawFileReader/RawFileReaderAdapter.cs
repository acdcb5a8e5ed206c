// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Opens raw files for reading.</summary>
    public static class RawFileReaderAdapter
    {
        /// <summary>A reader of the file; IsError (with FileError) when it cannot be read.</summary>
        public static IRawDataExtended FileFactory(string fileName)
        {
            return new RawFileAccess(fileName);
        }
    }
}
