// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a node that takes results of type T from its parent, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public interface IResultsSink<in T>
    {
        void OnResultsSent(IProcessingNode sender, T result);
    }
}
