// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the licence feature a node needs, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LicenseFeatureAttribute : Attribute
    {
        public LicenseFeatureAttribute()
        {
        }

        public LicenseFeatureAttribute(string feature)
        {
            Feature = feature;
        }

        public string Feature { get; set; }
        public string Description { get; set; }
        public bool ShowIfNotAvailable { get; set; }
    }
}
