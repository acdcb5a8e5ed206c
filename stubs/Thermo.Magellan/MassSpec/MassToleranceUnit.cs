// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the unit of a mass tolerance, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public enum MassToleranceUnit
    {
        Da,
        Ppm,
        MmuOrMDa
    }
}
