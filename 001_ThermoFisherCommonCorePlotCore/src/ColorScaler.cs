using System;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Turns a normalised intensity (0 to 1) into a shade, for band (ion map) plots. The shade
    /// runs from ColorZero through Color20, Color40, Color60 and Color80 to ColorFull; a stop that
    /// was never set lies on the straight line between its set neighbours.
    /// </summary>
    public class ColorScaler
    {
        private const int TableSize = 256;

        private readonly PlotColor[] _stops = new PlotColor[6];
        private readonly bool[] _stopSet = new bool[6];
        private PlotColor[] _table;

        public PlotColor ColorZero
        {
            get => _stops[0];
            set => SetStop(0, value);
        }

        public PlotColor Color20
        {
            get => _stops[1];
            set => SetStop(1, value);
        }

        public PlotColor Color40
        {
            get => _stops[2];
            set => SetStop(2, value);
        }

        public PlotColor Color60
        {
            get => _stops[3];
            set => SetStop(3, value);
        }

        public PlotColor Color80
        {
            get => _stops[4];
            set => SetStop(4, value);
        }

        public PlotColor ColorFull
        {
            get => _stops[5];
            set => SetStop(5, value);
        }

        /// <summary>
        /// When set, shades are given as grey levels of the same brightness.
        /// </summary>
        public bool IsGrayScale { get; set; }

        /// <summary>
        /// Builds the table of shades. With enhanceDensity, low intensities are lifted
        /// (log(1 + f * v) / log(1 + f) for a factor f above zero), so faint bands stay visible.
        /// </summary>
        public void CreateColorTable(bool enhanceDensity, double enhanceFactor)
        {
            var stops = FilledStops();
            _table = new PlotColor[TableSize];
            for (var i = 0; i < TableSize; i++)
            {
                var value = (double)i / (TableSize - 1);
                if (enhanceDensity && enhanceFactor > 0)
                {
                    value = Math.Log(1 + enhanceFactor * value) / Math.Log(1 + enhanceFactor);
                }

                var position = value * (stops.Length - 1);
                var low = Math.Min((int)position, stops.Length - 2);
                var color = Blend(stops[low], stops[low + 1], position - low);
                if (IsGrayScale)
                {
                    var gray = (byte)Math.Round(0.299 * color.R + 0.587 * color.G + 0.114 * color.B);
                    color = PlotColor.FromRgb(gray, gray, gray);
                }

                _table[i] = color;
            }
        }

        /// <summary>
        /// The shade of a normalised intensity (clamped to 0 to 1) from the table made by
        /// CreateColorTable (made with no enhancement when not made yet).
        /// </summary>
        public void ConvertToColor(double value, out int red, out int green, out int blue)
        {
            if (_table == null)
            {
                CreateColorTable(false, 0);
            }

            var clamped = double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, value));
            var color = _table[(int)Math.Round(clamped * (TableSize - 1))];
            red = color.R;
            green = color.G;
            blue = color.B;
        }

        private void SetStop(int index, PlotColor color)
        {
            _stops[index] = color;
            _stopSet[index] = true;
        }

        private PlotColor[] FilledStops()
        {
            var stops = (PlotColor[])_stops.Clone();
            if (!_stopSet[0])
            {
                stops[0] = PlotColor.White;
            }

            if (!_stopSet[5])
            {
                stops[5] = PlotColor.Black;
            }

            var previous = 0;
            for (var i = 1; i < stops.Length; i++)
            {
                if (i == stops.Length - 1 || _stopSet[i])
                {
                    for (var j = previous + 1; j < i; j++)
                    {
                        stops[j] = Blend(stops[previous], stops[i], (double)(j - previous) / (i - previous));
                    }

                    previous = i;
                }
            }

            return stops;
        }

        private static PlotColor Blend(PlotColor from, PlotColor to, double fraction)
        {
            return PlotColor.FromRgb(
                (byte)Math.Round(from.R + (to.R - from.R) * fraction),
                (byte)Math.Round(from.G + (to.G - from.G) * fraction),
                (byte)Math.Round(from.B + (to.B - from.B) * fraction));
        }
    }
}
