// Stand-in for the instrument vendor's CommonCore data SDK (sequence files).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>A sequence file whose rows can be changed and saved.</summary>
    public interface ISequenceFileWriter : ISequenceFileAccess, IDisposable
    {
        bool Save();
    }
}
