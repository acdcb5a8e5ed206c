using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot.Controls
{
    /// <summary>
    /// Raised when a calibration point symbol was clicked: its amount, response and keys.
    /// </summary>
    public class SymbolSelectEventArgs : EventArgs
    {
        public SymbolSelectEventArgs(double amount, double response, string key, string peakKey)
        {
            Amount = amount;
            Response = response;
            Key = key;
            PeakKey = peakKey;
        }

        public double Amount { get; private set; }

        public double Response { get; private set; }

        public string Key { get; private set; }

        public string PeakKey { get; private set; }
    }
}
