// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a int parameter, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class IntegerParameter : NodeParameter<int>
    {
        public override void ParseValue(string text)
        {
            Value = int.Parse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture);
            IsValueSet = true;
        }
    }
}
