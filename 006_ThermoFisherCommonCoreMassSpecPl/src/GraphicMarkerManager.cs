using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The graphic markers a control's user adds by picking a region: each pick becomes a marker
    /// of the current GraphicMarkerAttribute on the picked trace.
    /// </summary>
    public class GraphicMarkerManager
    {
        /// <summary>The group name of the markers this manager adds.</summary>
        public const string MarkerGroup = "UserMarker";

        private GraphicMarkerAttribute _attribute = new GraphicMarkerAttribute();

        public GraphPlotBase GraphPlot { get; set; }

        /// <summary>Takes new settings; ClearAllMarkers removes the markers added here.</summary>
        public void GraphicMarkerUpdate(GraphicMarkerAttribute attribute)
        {
            if (attribute == null)
            {
                return;
            }

            _attribute = attribute;
            if (attribute.ClearAllMarkers && GraphPlot != null)
            {
                GraphPlot.RemoveMarker(MarkerGroup);
            }
        }

        /// <summary>Adds a marker over xStart..xEnd, yStart..yEnd (data values) on the trace.</summary>
        public void GraphicMarkerHandler(double xStart, double xEnd, double yStart, double yEnd, int traceId)
        {
            if (GraphPlot == null)
            {
                return;
            }

            GraphPlot.AddMarker(new GraphicMarker
            {
                MarkerStyle = _attribute.MarkerStyle,
                IntensityScale = GraphicMarker.ScaleType.Absolute,
                StartPosition = xStart,
                EndPosition = xEnd,
                StartIntensity = yStart,
                EndIntensity = yEnd,
                LineColor = _attribute.LineColor,
                FillColor = _attribute.FillColor,
                Fill = _attribute.Fill,
                Outline = _attribute.Outline,
                TraceMarkerDrawnOn = traceId,
                GroupName = MarkerGroup
            });
        }
    }
}
