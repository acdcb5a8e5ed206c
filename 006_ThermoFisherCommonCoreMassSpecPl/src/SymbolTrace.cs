/*
 * Draws each data point whose x lies inside StartRange..EndRange as the configured symbol. For
 * every symbol drawn it records a slightly padded pixel box together with the point's index.
 * HitTestSymbols searches only that record, so its answer reflects the last DrawData call. Before
 * any draw, or after a draw with no data, it finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A trace drawn as one symbol per point (calibration points). The pixel places of the
    /// symbols drawn last are kept so that a click can be matched to its point.
    /// </summary>
    internal class SymbolTrace : XYTrace, ISymbolTrace
    {
        /// <summary>
        /// Each entry pairs a symbol's pixel box, grown by one pixel on every side, with the index
        /// of its data point. The list is rebuilt on every DrawData call.
        /// </summary>
        private readonly List<KeyValuePair<Rectangle, int>> _drawnSymbols = new List<KeyValuePair<Rectangle, int>>();

        public SymbolTrace(Symbol.SymbolType type)
            : this(type, false)
        {
        }

        public SymbolTrace(Symbol.SymbolType type, bool filled)
        {
            SymbolToDraw = new Symbol(type) { FillSymbol = filled };
            SymbolColor = Color.Black;
            FillColor = Color.Black;
            SizeInInches = 0.1;
        }

        public ISymbol SymbolToDraw { get; set; }

        public Color SymbolColor { get; set; }

        public Color FillColor { get; set; }

        public double SizeInInches { get; set; }

        protected override void DrawData(Graphics graphics, DataScaler xScaler, DataScaler yScaler)
        {
            // Cleared first, so boxes from an earlier draw cannot be hit even when this draw
            // returns early.
            _drawnSymbols.Clear();
            IXYData data = XYData;
            if (data == null || SymbolToDraw == null)
            {
                return;
            }

            // Converts inches to pixels with DpiX when the page unit is pixels, otherwise
            // multiplies by 100, and never goes below 3. For example, 0.1 inch at 96 dpi gives 9,
            // since 9.6 is truncated.
            int size = Math.Max(3, (int)(SizeInInches * (graphics.PageUnit == GraphicsUnit.Pixel ? graphics.DpiX : 100)));
            // Writes the size into the symbol itself, overriding any Diameter set on it
            // beforehand.
            SymbolToDraw.Diameter = size;
            using (Pen pen = new Pen(SymbolColor, GetPenWidth(graphics, Thickness)))
            using (Brush brush = new SolidBrush(FillColor))
            {
                for (int i = 0; i < data.Length; i++)
                {
                    double x = data.X(i);
                    // Points outside the x range are neither drawn nor recorded, so they cannot be
                    // hit.
                    if (x < StartRange || x > EndRange)
                    {
                        continue;
                    }

                    int px = ToPixel(xScaler, x);
                    int py = ToPixel(yScaler, data.Y(i));
                    SymbolToDraw.Draw(graphics, pen, brush, px, py);
                    // A box of size + 2 centred on the point. With size 9 at (100, 50), it spans x
                    // 95 to 106 and y 45 to 56.
                    _drawnSymbols.Add(new KeyValuePair<Rectangle, int>(new Rectangle(px - size / 2 - 1, py - size / 2 - 1, size + 2, size + 2), i));
                }
            }
        }

        /// <summary>
        /// True when point falls on a symbol drawn last time: amount and response take that
        /// point's x and y, key and peakKey its names (named points only).
        /// </summary>
        public bool HitTestSymbols(Point point, ref double amount, ref double response, ref string key, ref string peakKey)
        {
            // The first match in drawing order wins, so overlapping symbols resolve to the lower
            // point index.
            foreach (KeyValuePair<Rectangle, int> symbol in _drawnSymbols)
            {
                // The length check skips entries whose index no longer exists, which happens if
                // the data was replaced by fewer points after the last draw.
                if (!symbol.Key.Contains(point) || XYData == null || symbol.Value >= XYData.Length)
                {
                    continue;
                }

                amount = XYData.X(symbol.Value);
                response = XYData.Y(symbol.Value);
                // key and peakKey are left untouched unless the data is a NamedPointArray; null
                // names there become empty strings.
                NamedPointArray named = XYData as NamedPointArray;
                if (named != null)
                {
                    key = named[symbol.Value].Key ?? string.Empty;
                    peakKey = named[symbol.Value].PeakKey ?? string.Empty;
                }

                return true;
            }

            return false;
        }
    }
}
