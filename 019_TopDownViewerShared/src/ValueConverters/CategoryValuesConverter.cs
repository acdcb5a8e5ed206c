/*
 * Shows a category's values as one text block, one name per line, and writes edited text back into
 * a ProjectCategory. The category comes from the bindable ProjectCategory property. Returning to
 * values, names no longer in the text are dropped, names still present are kept, and new names are
 * created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TopDown.InstrumentData;
using TopDown.Viewer.Shared.ViewModel;
using static System.Environment;
using static System.StringSplitOptions;

namespace TopDown.Viewer.Shared.ValueConverters
{
    /// <summary>
    /// Derives from FrameworkElement so ProjectCategory can be set by binding.
    /// </summary>
    public class CategoryValuesConverter : FrameworkElement, IValueConverter
    {
        public static DependencyProperty ProjectCategoryProperty = DependencyProperty.Register("ProjectCategory", typeof(object),
            typeof(CategoryValuesConverter));

        public object ProjectCategory
        {
            get { return GetValue(ProjectCategoryProperty); }
            set { SetValue(ProjectCategoryProperty, value); }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var categoryValues = value as IEnumerable<ProjectCategoryValue>;
            // Names are joined with Environment.NewLine, the same separator that ConvertBack
            // splits on.
            return categoryValues == null ? null : $"{String.Join(NewLine, categoryValues.Select(x => x.Name))}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Blank lines are discarded and repeated names collapse into one entry.
            var stringValueSet = new HashSet<string>((value as string).Split(new[] { NewLine }, RemoveEmptyEntries));
            // Empty text returns a fresh empty list and leaves the category unchanged.
            if (stringValueSet.Count == 0) return new List<ProjectCategoryValue>();

            var category = ProjectCategory as ProjectCategory;
            var valuesToRemove = new List<ProjectCategoryValue>();

            foreach (var viewmodelValue in category.CategoryValues)
            {
                // A kept name is removed from the set, so only names that are new remain. If two
                // existing values share a name, only the first is kept.
                if (stringValueSet.Contains(viewmodelValue.Name)) {
                    stringValueSet.Remove(viewmodelValue.Name);
                } else {
                    valuesToRemove.Add(viewmodelValue);

                }
            }

            // Removal is done in a second loop so CategoryValues is not changed while being
            // enumerated. Example: values A and B with text "B" and "C" drop A, keep B and add C.
            foreach (var value2 in valuesToRemove)
            {
                category.CategoryValues.Remove(value2);
            }

            foreach (var stringValue in stringValueSet)
            {
                category.CreateAndAddValue(stringValue, true);
            }

            // The category's own collection is returned, not a copy.
            return category.CategoryValues;
        }
    }
}
