using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The ion markers of the traces of a plot.
    /// </summary>
    public class IonMarkerList
    {
        private readonly List<IonMarker> _markers = new List<IonMarker>();

        public ReadOnlyCollection<IonMarker> AllIonMarkerList
        {
            get { return new ReadOnlyCollection<IonMarker>(_markers); }
        }
    }
}
