using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Where a connected-line plot puts the apexes it finds as label candidates.
    /// </summary>
    internal interface IConnectedPlotAutoLabelSupport
    {
        /// <summary>Candidates stored so far.</summary>
        int Count { get; }

        /// <summary>Offers the point at index (drawn at x, y) as a candidate.</summary>
        void AddCandidate(int index, int x, int y);
    }
}
