// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): an extra result column a node adds to its matches, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public class CustomDataField
    {
        public CustomDataField(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
