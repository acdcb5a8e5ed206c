// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the node's icons, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ProcessingNodeAppearanceAttribute : Attribute
    {
        public string ImageSmallSource { get; set; }
        public string ImageLargeSource { get; set; }
    }
}
