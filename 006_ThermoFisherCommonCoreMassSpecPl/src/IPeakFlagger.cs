using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The pens a stick trace draws its peaks with.
    /// </summary>
    internal interface IPeakFlagger
    {
        /// <summary>The pen of an ordinary peak.</summary>
        Pen RegularPen { get; }
    }
}
