// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): one profile data point, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public class ProfilePoint
    {
        public ProfilePoint()
        {
        }

        public ProfilePoint(double position, double intensity)
        {
            Position = position;
            Intensity = intensity;
        }

        public double Position { get; set; }
        public double Intensity { get; set; }
    }
}
