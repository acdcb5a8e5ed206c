// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): the analysis a workflow runs in, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class AnalysisDefinition
    {
        public AnalysisDefinition()
        {
            StudyDefinition = new StudyDefinition();
        }

        public StudyDefinition StudyDefinition { get; set; }
    }
}
