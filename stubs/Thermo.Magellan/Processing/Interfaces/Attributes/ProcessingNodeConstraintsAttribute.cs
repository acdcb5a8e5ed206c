// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces.Attributes): limits on where a node may be used, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ProcessingNodeConstraintsAttribute : Attribute
    {
        public UsageConstraint UsageConstraint { get; set; }
    }
}
