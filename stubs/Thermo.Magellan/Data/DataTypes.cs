// Stand-in for the nodes' host program SDK (Thermo.Magellan.BL.Data): the data-type names of connection points, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.BL.Data
{
    public static class DataTypes
    {
        public const string MSnSpectra = "http://thermo.magellan.com/owl/DataTypes/MSnSpectra";
        public const string SpectrumFiles = "http://thermo.magellan.com/owl/DataTypes/SpectrumFiles";
    }
}
