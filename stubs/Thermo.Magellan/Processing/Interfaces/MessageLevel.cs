// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the level of a log message, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public enum MessageLevel
    {
        Debug,
        Information,
        Warning,
        Error
    }
}
