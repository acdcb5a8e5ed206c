// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces.Attributes): how often a node may stand in a workflow, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces.Attributes
{
    public enum UsageConstraint
    {
        None,
        Single
    }
}
