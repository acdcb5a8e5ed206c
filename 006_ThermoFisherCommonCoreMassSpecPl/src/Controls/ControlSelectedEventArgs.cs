using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when a plot control becomes selected or loses its selection.
    /// </summary>
    public class ControlSelectedEventArgs : EventArgs
    {
        public ControlSelectedEventArgs(bool selected, ControlIdentification id)
        {
            Selected = selected;
            Id = id;
        }

        public bool Selected { get; private set; }

        public ControlIdentification Id { get; private set; }
    }
}
