using System;
using ThermoFisher.CommonCore.Data;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when the ion map settings panel changes: the map mode and masses now chosen.
    /// </summary>
    public class IonMapSettingEventArgs : EventArgs
    {
        public IonMapSettingEventArgs(IonMapAttribute settings)
        {
            Settings = settings;
        }

        public IonMapAttribute Settings { get; private set; }
    }
}
