/*
 * Turns a numeric score into a green brush, brighter for higher scores, with null shown as
 * transparent. Scores can be taken as-is or as -log10 of the value, and are clamped to the
 * Minimum..Maximum range before being scaled to 0..255.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TopDown.Viewer.Shared.ValueConverters
{
    public class ScoreToColorConverter : IValueConverter
    {
        private readonly SolidColorBrush _noScore = new SolidColorBrush(Colors.Transparent);

        public ScoreToColorConverter()
        {
            // Defaults already hold -log10 values: 10 and 70 match raw scores of 1e-10 and 1e-70.
            this.Minimum = 10;
            this.Maximum = 70;
            this.Range = 60;
            this.IsLogScale = true;
        }

        public ScoreToColorConverter(double minimum, double maximum, bool isLogScale)
        {
            this.IsLogScale = isLogScale;
            if (isLogScale)
            {
                // Bounds are moved to the same -log10 scale that Convert applies, e.g. 1e-10 and
                // 1e-70 become 10 and 70.
                this.Minimum = -Math.Log10(minimum);
                this.Maximum = -Math.Log10(maximum);
            }
            else
            {
                this.Minimum = minimum;
                this.Maximum = maximum;
            }
            this.Range = Math.Abs(this.Maximum - this.Minimum);
        }

        public double Minimum { get; }

        public double Maximum { get; }

        public double Range { get; }

        public bool IsLogScale { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return _noScore;
            // The value must be a boxed double. A raw 0 gives infinity, which clamps to the
            // maximum.
            var doubleValue = this.IsLogScale ? -Math.Log10((double)value) : (double)value;

            var max = this.Maximum;
            var min = this.Minimum;

            if (doubleValue > max)
            {
                doubleValue = max;
            }
            else if (doubleValue < min)
            {
                doubleValue = min;
            }

            // Example with the defaults: a value of 1e-40 gives 40, so (40 - 10) * 255 / 60 =
            // 127.5, and the byte cast truncates this to a green of 127.
            var scaleFactor = 255.0 / this.Range;
            var color = (doubleValue - min) * scaleFactor;
            return new SolidColorBrush { Color = Color.FromRgb((byte)0, (byte)color, (byte)0) };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
