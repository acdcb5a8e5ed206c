using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A symbol drawn at a point (calibration points, marker ends).
    /// </summary>
    public interface ISymbol
    {
        Symbol.SymbolType Type { get; }

        bool FillSymbol { get; set; }

        /// <summary>Size in pixels.</summary>
        int Diameter { get; set; }

        void Draw(Graphics graphics, Pen pen, Brush brush, int x, int y);
    }
}
