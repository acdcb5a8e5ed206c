// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Processing.Interfaces): declares an input or output connection point, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Processing.Interfaces
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ConnectionPointDataContractAttribute : Attribute
    {
        public ConnectionPointDataContractAttribute(string connectionPoint, string dataType)
        {
            ConnectionPoint = connectionPoint;
            DataType = dataType;
        }

        public string ConnectionPoint { get; private set; }
        public string DataType { get; private set; }
        public string[] DataTypeAttributes { get; set; }
    }
}
