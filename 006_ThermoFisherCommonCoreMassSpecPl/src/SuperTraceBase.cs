using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A trace drawn over a group of traces (for example a summed trace above its parts).
    /// </summary>
    internal class SuperTraceBase : DrawnRectangle
    {
    }
}
