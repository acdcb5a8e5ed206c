// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Kind of sample in a sequence row.</summary>
    public enum SampleType
    {
        Unknown = 0,
        Blank = 1,
        QC = 2,
        StdClear = 3,
        StdUpdate = 4,
        StdBracket = 5,
        StdBracketStart = 6,
        StdBracketEnd = 7,
        Program = 8,
    }
}
