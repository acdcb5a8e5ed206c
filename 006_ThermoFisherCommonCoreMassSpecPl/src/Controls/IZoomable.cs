using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A plot control that zooms in and out along its axes.
    /// </summary>
    public interface IZoomable
    {
        bool ZoomInX();

        bool ZoomInY();

        bool ZoomOutX();

        bool ZoomOutY();

        void ResetScaling();
    }
}
