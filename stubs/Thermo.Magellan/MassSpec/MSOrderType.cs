// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the MS level of a scan, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public enum MSOrderType
    {
        Any = 0,
        Ms = 1,
        Ms2 = 2,
        Ms3 = 3
    }
}
