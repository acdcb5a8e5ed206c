// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Kind of file a file header describes.</summary>
    public enum FileType
    {
        NotSupported = 0,
        ExperimentMethod = 1,
        SampleList = 2,
        ProcessingMethod = 3,
        RawFile = 4,
        TuneMethod = 5,
        ResultsFile = 6,
    }
}
