/*
 * Shows a collection of scan header summaries as their scan indexes separated by commas, e.g.
 * indexes 3, 4 and 7 become "3,4,7". Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TopDown.InstrumentData;

namespace TopDown.Viewer.Shared.ValueConverters
{
    [ValueConversion(typeof(ICollection<IScanHeaderSummary>), typeof(string))]
    public class ScanRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not an ICollection<IScanHeaderSummary>, including null, yields
            // null.
            var summaries = value as ICollection<IScanHeaderSummary>;
            return summaries == null ? null : string.Join(",", summaries.Select(x => x.ScanIndex)); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
