// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>One column of a status log, tune or trailer extra record.</summary>
    public interface IHeaderItem
    {
        string Label { get; }
        GenericDataTypes DataType { get; }
        int StringLengthOrPrecision { get; }
        bool IsScientificNotation { get; }
    }
}
