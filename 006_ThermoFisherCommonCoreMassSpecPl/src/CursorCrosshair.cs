using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The crosshair that follows the mouse over a plot control: lines across the plot region
    /// at the mouse (or a small cross). It is drawn straight onto the control and wiped by
    /// repainting the area it covered.
    /// </summary>
    public class CursorCrosshair
    {
        public enum CrosshairStyle { Crosshair, SmallCrosshair }

        private Rectangle _drawnArea = Rectangle.Empty;
        private CrosshairStyle _style = CrosshairStyle.Crosshair;

        public bool Enabled { get; set; }

        public Color LineColor { get; set; }

        public CursorCrosshair()
        {
            LineColor = Color.Gray;
        }

        /// <summary>Forgets the drawn crosshair without repainting (the control repaints itself).</summary>
        public void Reset()
        {
            _drawnArea = Rectangle.Empty;
        }

        /// <summary>Wipes the drawn crosshair by invalidating the area it covered.</summary>
        public void Clear(Control control)
        {
            if (control != null && !_drawnArea.IsEmpty)
            {
                control.Invalidate(_drawnArea);
            }

            _drawnArea = Rectangle.Empty;
        }

        public void UpdateMarkerStyle(Control control, CrosshairStyle style)
        {
            if (style != _style)
            {
                Clear(control);
                _style = style;
            }
        }

        /// <summary>
        /// Moves the crosshair to the x value in the region of the trace type that holds it, at
        /// the region's middle height (nothing when no region holds the value).
        /// </summary>
        public void Update(Control control, CursorInput cursorInput, double xValue, CursorRegion.TraceType traceType, CursorPick.Style style)
        {
            CursorRegion region = cursorInput == null ? null : cursorInput.Find(xValue, style, traceType);
            if (region == null)
            {
                Clear(control);
                return;
            }

            Update(control, region, new Point(region.XCoordinateAtValue(xValue), region.Inner.Top + (region.Inner.Height / 2)));
        }

        /// <summary>Moves the crosshair to point inside region (nothing when disabled).</summary>
        public void Update(Control control, CursorRegion region, Point point)
        {
            Clear(control);
            if (!Enabled || control == null || region == null || !control.IsHandleCreated)
            {
                return;
            }

            Rectangle inner = region.Inner;
            using (Graphics graphics = control.CreateGraphics())
            using (Pen pen = new Pen(LineColor))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                if (_style == CrosshairStyle.SmallCrosshair)
                {
                    graphics.DrawLine(pen, point.X - 6, point.Y, point.X + 6, point.Y);
                    graphics.DrawLine(pen, point.X, point.Y - 6, point.X, point.Y + 6);
                    _drawnArea = new Rectangle(point.X - 7, point.Y - 7, 15, 15);
                }
                else
                {
                    graphics.DrawLine(pen, inner.Left, point.Y, inner.Right, point.Y);
                    graphics.DrawLine(pen, point.X, inner.Top, point.X, inner.Bottom);
                    _drawnArea = Rectangle.Union(new Rectangle(inner.Left, point.Y - 1, inner.Width + 1, 3), new Rectangle(point.X - 1, inner.Top, 3, inner.Height + 1));
                }
            }
        }
    }
}
