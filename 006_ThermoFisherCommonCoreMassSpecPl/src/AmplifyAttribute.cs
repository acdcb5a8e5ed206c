using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Settings for the amplify tool of a plot control: whether a drag adds or clears an
    /// amplified region, the factor, or a request to clear every amplifier.
    /// </summary>
    public class AmplifyAttribute
    {
        public AmplifyAttribute()
        {
            AmplifyFactor = 2.0;
        }

        public bool EnableAmplifier { get; set; }

        public bool ClearAmplifyRegion { get; set; }

        public bool ClearAllAmplifiers { get; set; }

        public double AmplifyFactor { get; set; }
    }
}
