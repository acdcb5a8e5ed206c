using System;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>Raised when the scan chosen on an ion map changes.</summary>
    public class IonMapScanUpdateEventArgs : EventArgs
    {
        public IonMapScanUpdateEventArgs(IonMapScanUpdate update)
        {
            Update = update;
        }

        public IonMapScanUpdate Update { get; private set; }
    }
}
