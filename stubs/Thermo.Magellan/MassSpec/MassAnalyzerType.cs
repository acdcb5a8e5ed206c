// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the mass analyzer of a scan, written from the 008 nodes' calls (they match its member names as text).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public enum MassAnalyzerType
    {
        Any,
        IonTrap,
        FourierTransform,
        TimeOfFlight,
        Quadrupole,
        Sector
    }
}
