using System;
using System.Globalization;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A typeface at a size in points. Key identifies the font for caching.
    /// </summary>
    public class PlotFont : IDisposable
    {
        public PlotFont(PlotTypeface face, double size)
        {
            Face = face;
            Size = size;
        }

        public PlotFont(string fontFamily, double size) : this(new PlotTypeface(fontFamily), size)
        {
        }

        public PlotTypeface Face { get; }

        public double Size { get; }

        public string Key => Face.FontFamily + "|" + Face.Style + "|" + Face.Weight + "|" + Size.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// A plot font holds no system resources; the renderers own the fonts they make from it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
