// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): groups parameter fields in the host's editor, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ParameterGroupAttribute : Attribute
    {
        public string GroupName { get; set; }
        public bool IsDominant { get; set; }
        public bool IsValueUnique { get; set; }
        public bool IsControlledValueUnique { get; set; }
    }
}
