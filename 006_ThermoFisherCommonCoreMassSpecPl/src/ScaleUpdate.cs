using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// An intensity range waiting to be applied to a plot once it has data.
    /// </summary>
    public class ScaleUpdate
    {
        public bool UpdatePending { get; set; }

        public DoubleRange AbsRange { get; set; }
    }
}
