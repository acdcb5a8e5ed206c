// Stand-in for the instrument vendor's CommonCore data SDK (raw-file reader).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Hands out one reader of the same file per thread.</summary>
    public interface IRawFileThreadManager : IDisposable
    {
        IRawDataExtended CreateThreadAccessor();
    }
}
