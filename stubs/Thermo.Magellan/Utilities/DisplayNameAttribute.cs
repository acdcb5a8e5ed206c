// Stand-in for the nodes' host program SDK (Thermo.Magellan.Utilities): the text shown for an enum member, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.Utilities
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
