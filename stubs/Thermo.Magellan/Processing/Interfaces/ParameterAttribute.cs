// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the settings a node parameter field is declared with, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class ParameterAttribute : Attribute
    {
        public string Category { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public string MinimumValue { get; set; }
        public string MaximumValue { get; set; }
        public bool IsAdvanced { get; set; }
        public bool IsHidden { get; set; }
        public bool ValueRequired { get; set; }
        public int Position { get; set; }
        public string Subset { get; set; }
        public ParameterPurpose IntendedPurpose { get; set; }
    }
}
