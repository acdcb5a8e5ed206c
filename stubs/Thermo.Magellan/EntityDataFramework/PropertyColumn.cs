// Stand-in for the nodes' host program SDK (Thermo.Magellan.EntityDataFramework): a result property shown as a grid column, written from the 008 value editor's calls.
using System;

namespace Thermo.Magellan.EntityDataFramework
{
    public class PropertyColumn
    {
        public string Name { get; set; }
        public Type ValueType { get; set; }
    }
}
