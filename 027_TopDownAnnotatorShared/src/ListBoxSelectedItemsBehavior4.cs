/*
 * Attaches to a ListBox and mirrors its selection into the two-way bindable
 * SelectedStandardModifications property. This property is registered on this type, so it is
 * separate from the same-named property on ListBoxSelectedItemsBehavior. The handler is added on
 * attach and removed on detach. Each change copies the selected items into a new array, and an
 * empty selection sets null.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TopDown.Annotator.Shared
{
    public class ListBoxSelectedItemsBehavior4 : Behavior<ListBox>
    {
        public static readonly DependencyProperty SelectedStandardModificationsProperty = DependencyProperty.Register("SelectedStandardModifications", typeof(IEnumerable), typeof(ListBoxSelectedItemsBehavior4), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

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
                AssociatedObject.SelectedItems.CopyTo(items, 0);
                SelectedStandardModifications = items;
            }
            else
            {
                // Bound code receives null, not an empty collection, when the selection is
                // cleared.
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
