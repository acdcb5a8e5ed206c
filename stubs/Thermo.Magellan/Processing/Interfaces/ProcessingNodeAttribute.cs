// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): registers a class as a processing node, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ProcessingNodeAttribute : Attribute
    {
        public ProcessingNodeAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public ProcessingNodeAttribute(string guid, string category, string displayName, string description, bool visible) : this(guid)
        {
            Category = category;
            DisplayName = displayName;
            Description = description;
            Visible = visible;
        }

        public Guid Guid { get; private set; }
        public string Category { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int MainVersion { get; set; }
        public int MinorVersion { get; set; }
        public bool Visible { get; set; }
    }
}
