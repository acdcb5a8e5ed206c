using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A line drawer that collects connected segments and draws them in one call.
    /// </summary>
    public interface IBufferedLine
    {
        void MoveTo(int startX, int startY);

        void LineTo(Graphics graphics, Pen pen, int endX, int endY);

        void FlushLine();
    }
}
