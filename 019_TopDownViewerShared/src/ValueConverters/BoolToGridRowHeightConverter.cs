/*
 * Shows or hides a Grid row from a bool by handing back either a chosen height or a zero height.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TopDown.Viewer.Shared.ValueConverters
{
    [ValueConversion(typeof(bool), typeof(GridLength), ParameterType = typeof(string))]
    public class BoolToGridRowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var gridHeightParameter = parameter as string;

            GridLength gridLength;
            if (!string.IsNullOrEmpty(gridHeightParameter))
            {
                var glc = new GridLengthConverter();
                // GridLengthConverter reads strings such as "Auto", "2*" or "150" into a
                // GridLength.
                gridLength = (GridLength)glc.ConvertFrom(gridHeightParameter);
            }
            else
            {
                // With no parameter the row takes one star share of the free space.
                gridLength = new GridLength(1, GridUnitType.Star);
            }

            // The value must be a bool, or the cast throws; false gives a height of 0 pixels,
            // collapsing the row.
            return ((bool)value) ? gridLength : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not necessary.
            return null;
        }
    }
}
