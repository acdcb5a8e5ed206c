// Stand-in for the instrument vendor's CommonCore data SDK (sequence files).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Opens sequence files for writing.</summary>
    public static class SequenceFileWriterFactory
    {
        /// <summary>A writer of the file; with openExisting the rows already in it are kept.</summary>
        public static ISequenceFileWriter CreateSequenceFileWriter(string fileName, bool openExisting)
        {
            return new SequenceFile(fileName, openExisting);
        }
    }
}
