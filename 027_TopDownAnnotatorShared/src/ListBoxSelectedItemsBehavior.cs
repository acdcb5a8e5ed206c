/*
 * Attaches to a ListBox and mirrors its current selection into the two-way bindable
 * SelectedStandardModifications property, so a bound view model receives the selected items. The
 * handler is subscribed when the behavior attaches and removed when it detaches. Each selection
 * change copies the items into a new array, and an empty selection sets null.
 */
using Microsoft.Xaml.Behaviors;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TopDown.Annotator.Shared
{
    public class ListBoxSelectedItemsBehavior : Behavior<ListBox>
    {
        public static readonly DependencyProperty SelectedStandardModificationsProperty = DependencyProperty.Register("SelectedStandardModifications", typeof(IEnumerable), typeof(ListBoxSelectedItemsBehavior), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        protected override void OnAttached()
        {
            AssociatedObject.SelectionChanged += AssociatedObjectSelectionChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= AssociatedObjectSelectionChanged;
        }
        //When the selection changes in the ListBox, change the selection.
        private void AssociatedObjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociatedObject.SelectedItems.Count > 0)
            {
                // Because each change assigns a fresh array rather than the live SelectedItems
                // list, the property gets a new value that the binding pushes out.
                var items = new object[AssociatedObject.SelectedItems.Count];
                AssociatedObject.SelectedItems.CopyTo(items, 0);
                SelectedStandardModifications = items;
            }
            else
            {
                SelectedStandardModifications = null;
            }
        }

        public IEnumerable SelectedStandardModifications
        {
            get => (IEnumerable)GetValue(SelectedStandardModificationsProperty);
            set => SetValue(SelectedStandardModificationsProperty, value);
        }
    }
}
