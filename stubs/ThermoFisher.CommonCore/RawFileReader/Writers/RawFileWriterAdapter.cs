// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader.Writers
{
    /// <summary>Opens raw-file writers.</summary>
    public static class RawFileWriterAdapter
    {
        /// <summary>
        /// A writer of a new raw file. The file exists (empty, in acquisition) once this returns. When the name is
        /// taken, permitRenaming picks "name_1.raw", "name_2.raw" ...; otherwise the writer reports an error.
        /// </summary>
        public static IRawFileWriter GetRawFileWriter(string fileName, bool permitRenaming)
        {
            return new RawFileWriter(fileName, permitRenaming);
        }
    }
}
