// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): declares a parameter chosen from a list of strings, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class StringSelectionParameterAttribute : ParameterAttribute
    {
        public string[] SelectionValues { get; set; }
        public bool Sorted { get; set; }
        public bool IsMultiSelect { get; set; }
    }
}
