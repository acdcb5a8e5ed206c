using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Chooses the pen each point of a trace is drawn with.
    /// </summary>
    public interface IPeakPen : IDisposable
    {
        /// <summary>The pen for the point at index of the trace's data.</summary>
        Pen PenFor(int index);
    }
}
