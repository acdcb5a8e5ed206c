/*
 * Links a data file to the value it holds for one project category. Convert finds that value in
 * the file's CategoryValues. ConvertBack writes a chosen value into the data file given by the
 * bindable DataFile property.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TopDown.InstrumentData;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.ValueConverters
{
    public class CustomConverter : DependencyObject, IValueConverter
    {
        public static DependencyProperty DataFileProperty = DependencyProperty.Register("DataFile", typeof(DataFileLevelViewModel),
            typeof(CustomConverter));

        public DataFileLevelViewModel DataFile
        {
            get { return (DataFileLevelViewModel)GetValue(DataFileProperty); }
            set { SetValue(DataFileProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            var dataFile = value as DataFileLevelViewModel;
            // The parameter must be an object array whose first item is the ProjectCategory to
            // match.
            var category = (parameter as object[])[0] as ProjectCategory;
            foreach (var categoryPair in dataFile.CategoryValues)
            {
                // The first pair whose Category equals the requested one by == is returned; with
                // no match the result is null.
                if (categoryPair.Category == category)
                {
                    return categoryPair;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // The target data file comes from the DataFile property, not from the value being
            // converted back.
            var dataFile = DataFile;
            var pair = value as ProjectCategoryValue;
            var category = (parameter as object[])[0] as ProjectCategory;
            // The chosen value replaces any value the file already holds, or is added when none
            // exists.
            dataFile.AddOrReplaceCategoryValue(pair);
            return dataFile;
        }
    }
}
