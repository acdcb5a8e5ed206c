// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): the charge carrier of an ion, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public enum IonAdductType
    {
        Proton,
        Electron
    }
}
