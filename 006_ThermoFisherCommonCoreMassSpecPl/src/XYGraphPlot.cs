using System;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A plot of x, y traces and of symbol traces (category plots), as the XY plot control shows.
    /// </summary>
    public class XYGraphPlot : XYGraphBase
    {
        public XYGraphPlot()
        {
        }

        public XYGraphPlot(XYGraphPlot plotToCopy)
            : base(plotToCopy)
        {
            if (plotToCopy != null)
            {
                LabelX = plotToCopy.LabelX;
                TitleAtRight = plotToCopy.TitleAtRight;
                SpaceAtRight = plotToCopy.SpaceAtRight;
            }
        }

        /// <summary>Label peaks with their x value.</summary>
        public bool LabelX { get; set; }

        /// <summary>Trace titles go to the right of the plot, in SpaceAtRight characters.</summary>
        public bool TitleAtRight { get; set; }

        public double SpaceAtRight { get; set; }

        /// <summary>
        /// Adds a trace of the points (y in absolute units when absoluteScale) with an optional
        /// title; returns its id (its position among the traces).
        /// </summary>
        public int AddTrace(IXYData data, bool absoluteScale, string title)
        {
            int traceId = TraceList.Count;
            XYTrace trace = new XYTrace { TraceId = traceId, PercentYScale = !absoluteScale, Title = title };
            trace.SetPeaks(data);
            AddXYTrace(trace);
            return traceId;
        }

        /// <summary>
        /// Adds a trace drawn as symbols at the points; returns its id.
        /// </summary>
        public int AddSymbolTrace(IXYData data, int traceId, bool absoluteScale, string title, Symbol symbol, Color symbolColor, Color fillColor, double sizeInInches)
        {
            SymbolTrace trace = new SymbolTrace(symbol == null ? Symbol.SymbolType.Box : symbol.Type, symbol != null && symbol.FillSymbol)
            {
                TraceId = traceId,
                PercentYScale = !absoluteScale,
                Title = title,
                SymbolColor = symbolColor,
                FillColor = fillColor,
                SizeInInches = sizeInInches
            };
            if (symbol != null)
            {
                trace.SymbolToDraw = symbol;
            }

            trace.SetPeaks(data);
            AddXYTrace(trace);
            return traceId;
        }

        /// <summary>The points of the trace at the position, or null.</summary>
        public IXYData GetTraceData(int index)
        {
            return TraceData(index);
        }

        /// <summary>The points of the trace with the id, or null.</summary>
        public IXYData GetDataForTraceId(int traceId)
        {
            return TraceData(TraceIndexOfId(traceId));
        }

        public override object Clone()
        {
            return new XYGraphPlot(this);
        }

        public override void Draw(Graphics graphics)
        {
            SetLabelGaps(TitleAtRight ? Math.Max(1, SpaceAtRight) : 1, 1);
            base.Draw(graphics);
        }
    }
}
