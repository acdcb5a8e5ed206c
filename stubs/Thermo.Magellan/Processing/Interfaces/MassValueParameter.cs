// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a Thermo.Magellan.MassSpec.MassValue parameter, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class MassValueParameter : NodeParameter<Thermo.Magellan.MassSpec.MassValue>
    {
        public override void ParseValue(string text)
        {
            Value = Thermo.Magellan.MassSpec.MassValue.Parse(text);
            IsValueSet = true;
        }
    }
}
