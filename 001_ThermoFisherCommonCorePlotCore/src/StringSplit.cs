using System;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Base of the text blocks that break a string into parts at a delimiter, to be laid out on a
    /// surface within a width in pixels.
    /// </summary>
    internal abstract class StringSplit
    {
        protected StringSplit(string fullString, string delimiter, IPlotRender graphics, int xwidth)
        {
            FullString = fullString ?? string.Empty;
            Delimiter = delimiter;
            Graphics = graphics;
            XWidth = xwidth;
            Parts = string.IsNullOrEmpty(delimiter)
                ? new[] { FullString }
                : FullString.Split(new[] { delimiter }, StringSplitOptions.None);
        }

        public string FullString { get; }

        public string Delimiter { get; }

        public string[] Parts { get; }

        public int XWidth { get; }

        protected IPlotRender Graphics { get; }
    }
}
