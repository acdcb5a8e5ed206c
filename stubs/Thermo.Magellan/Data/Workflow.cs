// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): a workflow, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class Workflow : IWorkflow
    {
        public Workflow()
        {
            AnalysisDefinition = new AnalysisDefinition();
        }

        public string Name { get; set; }
        public AnalysisDefinition AnalysisDefinition { get; set; }
    }
}
