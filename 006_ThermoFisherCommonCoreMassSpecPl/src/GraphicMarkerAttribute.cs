using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Settings for the graphic markers a plot control adds (a rectangle or line over a picked
    /// region), or a request to clear every marker.
    /// </summary>
    public class GraphicMarkerAttribute
    {
        public GraphicMarkerAttribute()
        {
            MarkerStyle = GraphicMarker.Style.Rectangle;
            LineColor = Color.Black;
            FillColor = Color.LightGray;
            Outline = true;
        }

        public GraphicMarker.Style MarkerStyle { get; set; }

        public Color LineColor { get; set; }

        public Color FillColor { get; set; }

        public bool Fill { get; set; }

        public bool Outline { get; set; }

        public bool ClearAllMarkers { get; set; }
    }
}
