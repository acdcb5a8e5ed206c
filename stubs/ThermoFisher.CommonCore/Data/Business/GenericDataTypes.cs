// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Type of one column of a status log, tune or trailer extra record.</summary>
    public enum GenericDataTypes
    {
        NULL = 0,
        CHAR = 1,
        TRUEFALSE = 2,
        YESNO = 3,
        ONOFF = 4,
        UCHAR = 5,
        SHORT = 6,
        USHORT = 7,
        LONG = 8,
        ULONG = 9,
        FLOAT = 10,
        DOUBLE = 11,
        CHAR_STRING = 12,
        WCHAR_STRING = 13,
    }
}
