// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): the protein sequence file a node names (kept as its path), written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class FastaFileParameter : NodeParameter<string>
    {
        public override void ParseValue(string text)
        {
            Value = text;
            IsValueSet = true;
        }
    }
}
