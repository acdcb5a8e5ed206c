// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): a workflow: its name and the study it belongs to, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public interface IWorkflow
    {
        string Name { get; }
        AnalysisDefinition AnalysisDefinition { get; }
    }
}
