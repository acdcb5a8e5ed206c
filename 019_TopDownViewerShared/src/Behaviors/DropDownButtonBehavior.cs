using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace TopDown.Viewer.Shared.Behaviors
{
    /// <summary>
    /// Behavior to handle dropdown menu showing for WPF button.
    /// </summary>
    public class DropDownButtonBehavior : Behavior<Button>
    {
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// Override this to hook up functionality to the AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Passing true as handledEventsToo makes the menu open even when another handler has
            // already marked the click as handled.
            AssociatedObject.AddHandler(Button.ClickEvent, new RoutedEventHandler(AssociatedObject_Click), true);
        }

        /// <summary>
        /// Display context menu on click of button.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event.
        /// </param>
        /// <param name="e">
        /// Arguments associated with the event.
        /// </param>
        private void AssociatedObject_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Buttons without a context menu are ignored, so the behavior can be attached without
            // one.
            if (button?.ContextMenu == null)
                return;

            // Anchors the menu to the button so Bottom placement opens it directly beneath the
            // button rather than at the mouse.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Strips event handler when button is removed from display.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in OnAttached.
            AssociatedObject.RemoveHandler(Button.ClickEvent, new RoutedEventHandler(AssociatedObject_Click));
        }
    }
}
