/*
 * Attaches to a ListBox and mirrors its selection into the two-way bindable
 * SelectedRangeModifications property. The handler is subscribed on attach and removed on detach.
 * Unlike the other selection behaviors here, an empty selection assigns an empty array rather than
 * null, so bound code always sees a non-null collection after a change.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TopDown.Annotator.Shared
{
    public class ListBoxSelectedItemsBehavior2 : Behavior<ListBox>
    {
        public static readonly DependencyProperty SelectedRangeModificationsProperty = DependencyProperty.Register("SelectedRangeModifications", typeof(IEnumerable), typeof(ListBoxSelectedItemsBehavior2), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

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
            // Each change builds a new array sized to the selection count, so 3 selected items
            // give a 3-element array and none give an empty one.
            var items = new object[AssociatedObject.SelectedItems.Count];
            AssociatedObject.SelectedItems.CopyTo(items, 0);
            SelectedRangeModifications = items;
        }

        public IEnumerable SelectedRangeModifications
        {
            get => (IEnumerable)GetValue(SelectedRangeModificationsProperty);
            set => SetValue(SelectedRangeModificationsProperty, value);
        }
    }
}
