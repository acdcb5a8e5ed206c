/*
 * Attaches to a ListBox and mirrors its selection into the two-way bindable
 * SelectedCustomModifications property. This is a separate registration from the same-named
 * property on ListBoxSelectedItemsBehavior3. The handler is added on attach and removed on detach.
 * Each change copies the selected items into a new array, and an empty selection sets null.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TopDown.Annotator.Shared
{
    public class ListBoxSelectedItemsBehavior5 : Behavior<ListBox>
    {
        public static readonly DependencyProperty SelectedCustomModificationsProperty = DependencyProperty.Register("SelectedCustomModifications", typeof(IEnumerable), typeof(ListBoxSelectedItemsBehavior5), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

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
                // A new array on each change gives the binding a new reference, so the bound
                // source is updated even when the same items are selected again.
                var items = new object[AssociatedObject.SelectedItems.Count];
                AssociatedObject.SelectedItems.CopyTo(items, 0);
                SelectedCustomModifications = items;
            }
            else
            {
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
