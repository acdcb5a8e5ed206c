// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): the running workflow's settings, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing
{
    public class WorkflowService
    {
        public WorkflowService()
        {
            WorkflowSettings = new WorkflowSettings();
        }

        public WorkflowSettings WorkflowSettings { get; private set; }
    }
}
