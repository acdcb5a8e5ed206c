using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Keeps the headings a control sets on its plot, so they can be put back on the plot (for
    /// example after an undo swaps the plot object) before each draw. Only the sides it was given
    /// are touched; a manager made for a plot takes charge of all four sides, empty, so that
    /// its first SetHeader clears the plot's headings.
    /// </summary>
    public class HeadingManager
    {
        public enum HeaderPosition { Top, Bottom, Left, Right }

        private readonly Dictionary<HeaderPosition, TextBlock> _headers = new Dictionary<HeaderPosition, TextBlock>();

        public HeadingManager()
        {
        }

        public HeadingManager(GraphPlotBase plot)
        {
            GraphPlot = plot;
            foreach (HeaderPosition position in Enum.GetValues(typeof(HeaderPosition)))
            {
                _headers[position] = null;
            }
        }

        public GraphPlotBase GraphPlot { get; set; }

        /// <summary>Whether the headings extend over the top and bottom of the plot.</summary>
        public bool ToTop { get; private set; }

        public bool ToBottom { get; private set; }

        /// <summary>Stores the heading of one side (null removes it) and puts it on the plot.</summary>
        public void SetHeader(HeaderPosition position, TextBlock textBlock, bool toTop, bool toBottom)
        {
            ToTop = toTop;
            ToBottom = toBottom;
            _headers[position] = textBlock;
            if (GraphPlot != null)
            {
                GraphPlot.SetHeader(position, textBlock);
            }
        }

        /// <summary>Puts the heading of every side in its charge on the plot (none clears that side).</summary>
        public void SetHeader()
        {
            if (GraphPlot == null)
            {
                return;
            }

            foreach (KeyValuePair<HeaderPosition, TextBlock> header in _headers)
            {
                GraphPlot.SetHeader(header.Key, header.Value);
            }
        }
    }
}
