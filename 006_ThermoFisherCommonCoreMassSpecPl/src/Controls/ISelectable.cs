using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// A plot control that can be the selected one among the plots on a form.
    /// </summary>
    public interface ISelectable
    {
        bool ActiveSelection { get; }

        void ToggleControlSelection(object sender, ControlSelectedEventArgs e);
    }
}
