// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a multi-select list of modification names, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class ModificationParameter : NodeParameter<string>
    {
        /// <summary>The chosen modifications, one per entry of the ';'-separated text.</summary>
        public IEnumerable<string> ValueStrings
        {
            get { return string.IsNullOrEmpty(Value) ? Enumerable.Empty<string>() : Value.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0); }
        }

        public override void ParseValue(string text)
        {
            Value = text;
            IsValueSet = true;
        }
    }
}
