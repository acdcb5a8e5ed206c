using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Ties a horizontal scroll bar to a plot's x range: the bar spans the data (XAxisDataMin..
    /// XAxisDataMax) in thousandths, its thumb shows the visible range, and scrolling pans it.
    /// </summary>
    public class PlotScrollBarSupport
    {
        private const int Steps = 1000;
        private readonly HScrollBar _scrollBar;

        public PlotScrollBarSupport(HScrollBar scrollBar)
        {
            _scrollBar = scrollBar;
        }

        public void InitializeScrollBar(bool enableAutoScrolling, GraphPlotBase plot)
        {
            if (_scrollBar == null || plot == null)
            {
                return;
            }

            _scrollBar.Minimum = 0;
            _scrollBar.Maximum = Steps;
            UpdatePlotScrollBar(plot.Range, enableAutoScrolling, plot);
        }

        /// <summary>Sets the thumb to show range within the plot's data; hidden when the whole data shows.</summary>
        public void UpdatePlotScrollBar(DoubleRange range, bool enableAutoScrolling, GraphPlotBase plot)
        {
            if (_scrollBar == null || plot == null || range == null)
            {
                return;
            }

            double min = plot.XAxisDataMin;
            double span = plot.XAxisDataMax - min;
            if (!enableAutoScrolling || span <= 0 || range.Length >= span)
            {
                _scrollBar.Visible = false;
                return;
            }

            int large = Math.Max(1, (int)(Steps * range.Length / span));
            _scrollBar.LargeChange = large;
            _scrollBar.SmallChange = Math.Max(1, large / 10);
            _scrollBar.Maximum = Steps + large - 1;
            _scrollBar.Value = Math.Max(0, Math.Min(Steps, (int)(Steps * (range.Low - min) / span)));
            _scrollBar.Visible = true;
        }

        /// <summary>Pans the plot so its range starts where the thumb now is.</summary>
        public void Scroll(Control control, GraphPlotBase plot, ScrollEventArgs e)
        {
            if (plot == null || e == null)
            {
                return;
            }

            double min = plot.XAxisDataMin;
            double span = plot.XAxisDataMax - min;
            if (span <= 0)
            {
                return;
            }

            double start = min + span * e.NewValue / Steps;
            DoubleRange range = plot.Range;
            plot.PanXRange(start, start + range.Length);
            if (control != null)
            {
                control.Invalidate();
            }
        }
    }
}
