/*
 * Holds a chromatogram trace whose X values the cursor reads as times. It defaults to black and
 * point-to-point style. Draw chooses connected or stick rendering from the style and the number of
 * points.
 */
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    internal class ChromatogramTrace : PeaksTrace
    {
        public enum Style
        {
            PointToPoint, // Features discrete points connected by lines
            Stick         // Features blocks not connected by lines
        }

        public Color ChromatogramTraceColor
        {
            set { TraceColor = value; }
        }

        internal Style TraceStyle
        {
            set { _traceStyle = value; }
        }

        public GraphicMarkerList ChromatogramMarker
        {
            get { return TraceMarker; }
            set { TraceMarker = value; }
        }

        public override CursorRegion.CursorInputType TraceXValueType()
        {
            return CursorRegion.CursorInputType.CursorTime;
        }

        public ChromatogramTrace()
        {
            TraceColor = Color.Black;
            _traceStyle = Style.PointToPoint;
        }

        public override void Draw(Graphics graphics)
        {
            // A single point cannot be joined to anything, so a one-point chromatogram falls back
            // to stick drawing even in PointToPoint style. Every colour argument of DrawLines gets
            // the same trace colour.
            if ((_traceStyle == Style.PointToPoint) && (DataToPlot.Length != 1))
            {
                DrawConnected(graphics, TraceColor);
            }
            else
            {
                DrawLines(graphics, TraceColor, TraceColor, TraceColor, TraceColor);
            }
        }

        private Style _traceStyle;
    }
    //EOF ChromatogramTrace.cs
}
