// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data.Constants): data-type names of connection points, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.BL.Data.Constants
{
    public static class ConnectionPointDataContracts
    {
        public const string MSnSpectra = "http://thermo.magellan.com/owl/DataTypes/MSnSpectra";
    }
}
