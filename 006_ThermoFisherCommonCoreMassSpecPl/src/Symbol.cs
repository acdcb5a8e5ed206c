/*
 * Draws one marker centred on pixel (x, y), inside a square whose side is twice half the Diameter.
 * Box, circle and caret are filled first when filling is on, then outlined, so the pen edge stays
 * on top of the fill. The cross is two diagonals and is never filled. Diameter starts at 8 and may
 * be overwritten by the caller before drawing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A box, circle, cross or caret centred on a point, outlined with a pen and (when
    /// FillSymbol) filled with a brush. SymbolType.None draws nothing.
    /// </summary>
    public class Symbol : ISymbol
    {
        public enum SymbolType { None, Box, Circle, Cross, Caret }

        public Symbol(SymbolType type)
        {
            Type = type;
            Diameter = 8;
        }

        public SymbolType Type { get; private set; }

        public bool FillSymbol { get; set; }

        public int Diameter { get; set; }

        public void Draw(Graphics graphics, Pen pen, Brush brush, int x, int y)
        {
            // Half is at least 1, and odd diameters lose a pixel: a Diameter of 9 gives half 4 and
            // an 8-pixel box, while 0 or 1 gives a 2-pixel box.
            int half = Math.Max(1, Diameter / 2);
            Rectangle box = new Rectangle(x - half, y - half, 2 * half, 2 * half);
            // None, and any value not listed here, draws nothing.
            switch (Type)
            {
                case SymbolType.Box:
                    // Fills only when FillSymbol is set and a brush is given; a null brush leaves
                    // just the outline.
                    if (FillSymbol && brush != null)
                    {
                        graphics.FillRectangle(brush, box);
                    }

                    graphics.DrawRectangle(pen, box);
                    break;
                case SymbolType.Circle:
                    if (FillSymbol && brush != null)
                    {
                        graphics.FillEllipse(brush, box);
                    }

                    graphics.DrawEllipse(pen, box);
                    break;
                case SymbolType.Cross:
                    graphics.DrawLine(pen, box.Left, box.Top, box.Right, box.Bottom);
                    graphics.DrawLine(pen, box.Left, box.Bottom, box.Right, box.Top);
                    break;
                case SymbolType.Caret:
                    // The triangle runs from bottom-left up to the top centre and down to
                    // bottom-right. DrawLines leaves it open, so the outline has no base line,
                    // though a fill covers the whole triangle.
                    Point[] caret = { new Point(box.Left, box.Bottom), new Point(x, box.Top), new Point(box.Right, box.Bottom) };
                    if (FillSymbol && brush != null)
                    {
                        graphics.FillPolygon(brush, caret);
                    }

                    graphics.DrawLines(pen, caret);
                    break;
            }
        }
    }
}
