// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data.Constants): data-type attributes of connection points, written from the 008 nodes' calls.
using System;

namespace Thermo.Magellan.BL.Data.Constants
{
    public static class ConnectionPointDataContractAttributes
    {
        public const string Decharged = "http://thermo.magellan.com/owl/DataTypes/Decharged";
        public const string Deisotoped = "http://thermo.magellan.com/owl/DataTypes/Deisotoped";
    }
}
