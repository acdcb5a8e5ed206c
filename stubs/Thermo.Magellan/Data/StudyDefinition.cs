// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): the study: its folder, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class StudyDefinition
    {
        public string Directory { get; set; }
    }
}
