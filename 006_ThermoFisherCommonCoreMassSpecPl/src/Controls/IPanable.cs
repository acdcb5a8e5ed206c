using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A plot control whose x range can be panned.
    /// </summary>
    public interface IPanable
    {
        void Pan(double percentage, bool forward);

        void Pan(double start, double end);

        void TogglePan();
    }
}
