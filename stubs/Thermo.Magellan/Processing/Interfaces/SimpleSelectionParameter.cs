// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a parameter chosen from a list, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class SimpleSelectionParameter<T> : NodeParameter<T>
    {
        public override void ParseValue(string text)
        {
            Value = (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            IsValueSet = true;
        }
    }
}
