// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>Column definitions of an MS device's status log, trailer extra and tune records.</summary>
    public interface IMassSpecGenericHeaders
    {
        IHeaderItem[] StatusLogHeader { get; }
        IHeaderItem[] TrailerExtraHeader { get; }
        IHeaderItem[] TuneHeader { get; }
    }
}
