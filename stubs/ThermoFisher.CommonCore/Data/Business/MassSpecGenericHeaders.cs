// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Column definitions of an MS device's status log, trailer extra and tune records.</summary>
    public class MassSpecGenericHeaders : IMassSpecGenericHeaders
    {
        public IHeaderItem[] StatusLogHeader { get; set; }
        public IHeaderItem[] TrailerExtraHeader { get; set; }
        public IHeaderItem[] TuneHeader { get; set; }
    }
}
