namespace TopDown.FragmentMap.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Turns a background brush into a readable text brush: black on a light colour, white on a
    /// dark one. Anything that is not a solid colour gives the default brush.
    /// </summary>
    public class PickContrastValueConverter : IValueConverter
    {
        public static readonly Brush Black = Brushes.Black;
        public static readonly Brush White = Brushes.White;

        private readonly Brush _defaultBrush;

        public PickContrastValueConverter(Brush defaultBrush)
        {
            _defaultBrush = defaultBrush;
        }

        /// <summary>
        /// Perceived brightness from 0 (black) to 255 (white), weighting green most and blue least.
        /// </summary>
        public static double GetWeightedBrightness(Color color)
        {
            return Math.Sqrt(0.299 * color.R * color.R + 0.587 * color.G * color.G + 0.114 * color.B * color.B);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is SolidColorBrush brush && brush.Color.A > 0)
                return GetWeightedBrightness(brush.Color) > 128d ? Black : White;

            return _defaultBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
