/*
 * Attached properties let XAML mark a DataGrid for comparer-based sorting and give each column a
 * comparer and a starting direction. Turning the grid flag on hooks the grid's Sorting event. From
 * then on, each header click picks the next direction and clears the other columns' arrows. It
 * then loads the direction and member path into that column's sorter and hands the sorter to the
 * items' ListCollectionView as CustomSort.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TopDown.Viewer.Shared.Behaviors
{
    /// <summary>
    /// Sorts a DataGrid column with its own comparer instead of by the shown text. A grid with
    /// AllowCustomSort set sorts each column that has a CustomSorter through it; the first click
    /// sorts in the column's DefaultSortDirection, the next one reverses it.
    /// </summary>
    public static class CustomSortBehaviour
    {
        /// <summary>
        /// Stored on columns and read when that column's header is clicked; a null value leaves the
        /// column to the grid's default sorting.
        /// </summary>
        public static readonly DependencyProperty CustomSorterProperty =
            DependencyProperty.RegisterAttached("CustomSorter", typeof(ICustomSorter), typeof(CustomSortBehaviour));

        /// <summary>
        /// Read only when the clicked column has no sort direction yet, such as the first click or
        /// a click after another column was sorted.
        /// </summary>
        public static readonly DependencyProperty DefaultSortDirectionProperty =
            DependencyProperty.RegisterAttached("DefaultSortDirection", typeof(ListSortDirection), typeof(CustomSortBehaviour),
                new PropertyMetadata(ListSortDirection.Ascending));

        public static readonly DependencyProperty AllowCustomSortProperty =
            DependencyProperty.RegisterAttached("AllowCustomSort", typeof(bool), typeof(CustomSortBehaviour),
                new UIPropertyMetadata(false, OnAllowCustomSortChanged));

        public static ICustomSorter GetCustomSorter(DataGridColumn column) => (ICustomSorter)column.GetValue(CustomSorterProperty);

        public static void SetCustomSorter(DataGridColumn column, ICustomSorter value) => column.SetValue(CustomSorterProperty, value);

        public static ListSortDirection GetDefaultSortDirection(DataGridColumn column) => (ListSortDirection)column.GetValue(DefaultSortDirectionProperty);

        public static void SetDefaultSortDirection(DataGridColumn column, ListSortDirection value) => column.SetValue(DefaultSortDirectionProperty, value);

        public static bool GetAllowCustomSort(DataGrid grid) => (bool)grid.GetValue(AllowCustomSortProperty);

        public static void SetAllowCustomSort(DataGrid grid, bool value) => grid.SetValue(AllowCustomSortProperty, value);

        private static void OnAllowCustomSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid))
                return;

            // Removing first keeps the handler from being attached twice when the flag is set to
            // true again, and detaches it when the flag turns false.
            grid.Sorting -= HandleCustomSorting;
            if ((bool)e.NewValue)
                grid.Sorting += HandleCustomSorting;
        }

        private static void HandleCustomSorting(object sender, DataGridSortingEventArgs e)
        {
            var grid = (DataGrid)sender;
            var sorter = GetCustomSorter(e.Column);
            // Columns without a comparer, and views that cannot take one, keep the grid's own sorting.
            if (sorter == null || !(CollectionViewSource.GetDefaultView(grid.ItemsSource) is ListCollectionView view))
                return;

            // Marking the event handled keeps the DataGrid from applying its own sort after this
            // one.
            e.Handled = true;

            // No direction yet gives the default (Ascending unless set). Ascending gives
            // Descending, and Descending gives Ascending.
            var direction = e.Column.SortDirection == null
                ? GetDefaultSortDirection(e.Column)
                : e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            // Only the clicked column keeps an arrow, because the view sorts by this one comparer
            // alone.
            foreach (var column in grid.Columns)
            {
                if (column != e.Column)
                    column.SortDirection = null;
            }

            e.Column.SortDirection = direction;
            // The direction and path are set before the sorter becomes CustomSort, since assigning
            // CustomSort re-sorts the view with them at once.
            sorter.SortDirection = direction;
            sorter.SortMemberPath = e.Column.SortMemberPath;
            view.CustomSort = sorter;
        }
    }
}
