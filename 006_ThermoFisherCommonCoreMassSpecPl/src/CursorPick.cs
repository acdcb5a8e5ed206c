using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// A mouse drag over a plot control: started on press, followed on move (a rubber band drawn
    /// on the control), ended on release with the start and end pixels. Wide styles stretch the
    /// band across the plot region in one direction; the manual peak styles start the line at
    /// DataStart on the given trace.
    /// </summary>
    public class CursorPick
    {
        public enum Style { Automatic, Diagonal, WideHorizontal, WideVertical, ManualPeakPick, ManualAddPeak }

        private CursorRegion _region;
        private Point _start;
        private Point _current;
        private Rectangle _drawnArea = Rectangle.Empty;
        private Symbol.SymbolType _symbol;

        public bool PickStarted { get; private set; }

        public Style StyleUsed { get; private set; }

        /// <summary>The pixel the manual peak line starts from (set before Start).</summary>
        public Point DataStart { get; set; }

        /// <summary>The trace the manual peak styles work on.</summary>
        public IXYData Trace { get; private set; }

        public void SetTrace(IXYData data)
        {
            Trace = data;
        }

        public void Start(CursorRegion region, Control control, Point point, Style style, Symbol.SymbolType symbol)
        {
            _region = region;
            StyleUsed = style;
            _symbol = symbol;
            _start = (style == Style.ManualPeakPick || style == Style.ManualAddPeak) && !DataStart.IsEmpty ? DataStart : point;
            _current = point;
            PickStarted = true;
        }

        public void Move(Control control, MouseEventArgs e)
        {
            if (!PickStarted || control == null)
            {
                return;
            }

            Erase(control);
            _current = new Point(e.X, e.Y);
            Rectangle band = Band();
            if (!control.IsHandleCreated)
            {
                return;
            }

            using (Graphics graphics = control.CreateGraphics())
            using (Pen pen = new Pen(Color.Gray))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                if (StyleUsed == Style.ManualPeakPick || StyleUsed == Style.ManualAddPeak)
                {
                    graphics.DrawLine(pen, _start, _current);
                    if (_symbol != Symbol.SymbolType.None)
                    {
                        new Symbol(_symbol).Draw(graphics, pen, null, _current.X, _current.Y);
                    }
                }
                else
                {
                    graphics.DrawRectangle(pen, band);
                }
            }

            _drawnArea = band;
            _drawnArea.Inflate(6, 6);
        }

        /// <summary>
        /// Ends the drag: the start and end pixels (the end clamped into the region's plot
        /// area), or null when no drag was started.
        /// </summary>
        public GenericRange<Point> EndPick(Control control)
        {
            if (!PickStarted)
            {
                return null;
            }

            PickStarted = false;
            Erase(control);
            Point end = _current;
            if (_region != null && !_region.Inner.IsEmpty)
            {
                Rectangle inner = _region.Inner;
                end = new Point(Math.Max(inner.Left, Math.Min(inner.Right, end.X)), Math.Max(inner.Top, Math.Min(inner.Bottom, end.Y)));
            }

            GenericRange<Point> result = new GenericRange<Point>(_start, end);
            DataStart = Point.Empty;
            return result;
        }

        private Rectangle Band()
        {
            Rectangle band = Rectangle.FromLTRB(Math.Min(_start.X, _current.X), Math.Min(_start.Y, _current.Y), Math.Max(_start.X, _current.X), Math.Max(_start.Y, _current.Y));
            if (_region != null)
            {
                Rectangle inner = _region.Inner;
                if (StyleUsed == Style.WideHorizontal)
                {
                    band = Rectangle.FromLTRB(band.Left, inner.Top, band.Right, inner.Bottom);
                }
                else if (StyleUsed == Style.WideVertical)
                {
                    band = Rectangle.FromLTRB(inner.Left, band.Top, inner.Right, band.Bottom);
                }
            }

            return band;
        }

        private void Erase(Control control)
        {
            if (control != null && !_drawnArea.IsEmpty)
            {
                control.Invalidate(_drawnArea);
                control.Update();
            }

            _drawnArea = Rectangle.Empty;
        }
    }
}
