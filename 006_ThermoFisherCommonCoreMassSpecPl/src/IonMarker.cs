using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The ion markers a plot shows (m/z positions flagged on its traces).
    /// </summary>
    public class IonMarker
    {
        private readonly List<double> _positions = new List<double>();

        public IonMarker()
        {
        }

        /// <summary>A copy of source (empty for null).</summary>
        public IonMarker(IonMarker source)
        {
            if (source != null)
            {
                _positions.AddRange(source._positions);
            }
        }

        /// <summary>The x positions marked.</summary>
        public ReadOnlyCollection<double> Positions
        {
            get { return new ReadOnlyCollection<double>(_positions); }
        }
    }
}
