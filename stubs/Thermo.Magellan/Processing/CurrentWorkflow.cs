// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing): the workflow the nodes run in, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Thermo.Magellan.BL.Data;

namespace Thermo.Magellan.BL.Processing
{
    public class CurrentWorkflow
    {
        public CurrentWorkflow()
        {
            Workflow = new Workflow();
        }

        public Workflow Workflow { get; set; }

        public IWorkflow GetWorkflow()
        {
            return Workflow;
        }
    }
}
