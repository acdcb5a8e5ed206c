// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): what a finished node announces: the data types it sent, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    public class ResultsArguments : EventArgs
    {
        public ResultsArguments(params string[] dataTypes)
        {
            DataTypes = dataTypes ?? new string[0];
        }

        public IList<string> DataTypes { get; private set; }
    }
}
