// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a node as the host sees it, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public interface IProcessingNode
    {
        int ProcessingNodeNumber { get; }

        /// <summary>Called by the host when a parent node has sent all its results.</summary>
        void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs);
    }
}
