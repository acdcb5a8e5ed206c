// Stand-in for the instrument vendor's CommonCore data SDK (sequence files).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Reads sequence (sample list) files of the stand-in's format.</summary>
    public static class SequenceFileReader
    {
        public static ISequenceFileAccess OpenSequence(string fileName)
        {
            return new SequenceFile(fileName, true);
        }
    }
}
