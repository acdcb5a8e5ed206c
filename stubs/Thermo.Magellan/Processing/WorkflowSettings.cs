// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): settings shared by the nodes of a workflow, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing
{
    public class WorkflowSettings
    {
        public WorkflowSettings()
        {
            FileSpectraCount = new Dictionary<int, int>();
        }

        /// <summary>Spectra read per spectrum file ID.</summary>
        public Dictionary<int, int> FileSpectraCount { get; private set; }
    }
}
