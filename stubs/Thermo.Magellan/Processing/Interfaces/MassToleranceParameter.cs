// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a Thermo.Magellan.MassSpec.MassTolerance parameter, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class MassToleranceParameter : NodeParameter<Thermo.Magellan.MassSpec.MassTolerance>
    {
        public override void ParseValue(string text)
        {
            Value = Thermo.Magellan.MassSpec.MassTolerance.Parse(text);
            IsValueSet = true;
        }
    }
}
