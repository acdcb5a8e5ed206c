// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the kind of modification a modification parameter offers, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public enum ModificationType
    {
        Modification,
        TerminalModification
    }
}
