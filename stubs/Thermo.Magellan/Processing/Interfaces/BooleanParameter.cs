// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a bool parameter, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class BooleanParameter : NodeParameter<bool>
    {
        public override void ParseValue(string text)
        {
            Value = bool.Parse(text.Trim());
            IsValueSet = true;
        }
    }
}
