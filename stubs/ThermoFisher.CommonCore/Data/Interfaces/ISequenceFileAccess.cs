// Stand-in for the instrument vendor's CommonCore data SDK (sequence files).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Read access to a sequence file.</summary>
    public interface ISequenceFileAccess
    {
        bool IsError { get; }
        string FileError { get; }
        /// <summary>The rows; null when the file could not be read.</summary>
        IList<SampleInformation> Samples { get; }
    }
}
