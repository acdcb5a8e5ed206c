/*
 * Attaches to a ListBox and mirrors its selection into the two-way bindable
 * SelectedCustomModifications property for a bound view model. The handler is added on attach and
 * removed on detach. Each change copies the selected items into a new array, and an empty
 * selection sets the property to null, so bound code must handle null.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TopDown.Annotator.Shared
{
    public class ListBoxSelectedItemsBehavior3 : Behavior<ListBox>
    {
        public static readonly DependencyProperty SelectedCustomModificationsProperty = DependencyProperty.Register("SelectedCustomModifications", typeof(IEnumerable), typeof(ListBoxSelectedItemsBehavior3), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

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
                var items = new object[AssociatedObject.SelectedItems.Count];
                // CopyTo fills the whole array, starting at index 0.
                AssociatedObject.SelectedItems.CopyTo(items, 0);
                SelectedCustomModifications = items;
            }
            else
            {
                // Null rather than an empty array signals that nothing is selected.
                SelectedCustomModifications = null;
            }
        }

        public IEnumerable SelectedCustomModifications
        {
            get => (IEnumerable)GetValue(SelectedCustomModificationsProperty);
            set => SetValue(SelectedCustomModificationsProperty, value);
        }
    }
}
