/*
 * Defines RightOfTrace, the choice Graph stores through SetRightOfTrace.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    public class GraphEnums
    {
        public enum RightOfTrace { None, Axis, Legend }
    }
}
