// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the fragmentation (activation) of a scan, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    [Flags]
    public enum ActivationTypes
    {
        None = 0,
        CID = 1,
        ECD = 2,
        ETD = 4,
        HCD = 8,
        IRMPD = 16,
        UVPD = 32,
        EThcD = 64
    }
}
