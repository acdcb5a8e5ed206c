// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): a parameter value the host sets on a node field, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    /// <summary>
    /// A node parameter: the host parses the declared default (or the user's text) into Value.
    /// </summary>
    public abstract class NodeParameter<T>
    {
        public T Value { get; set; }

        public bool IsValueSet { get; set; }

        /// <summary>Parses the parameter's text form, as the host does for defaults and user input.</summary>
        public abstract void ParseValue(string text);
    }
}
