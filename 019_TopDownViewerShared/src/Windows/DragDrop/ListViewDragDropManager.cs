/*
 * Turns mouse presses and moves on a ListView into WPF drag-and-drop of its items, and applies
 * each drop as a Move on the ObservableCollection. A left press records which item was hit and
 * where. A move beyond the system drag distance starts DoDragDrop with that item, which returns
 * only when the drag ends, and then DropFinished fires. DragOver and GiveFeedback set the effect
 * and the cursor. Drop works out the old and new index, offers both to ProcessDrop handlers, and
 * otherwise moves the item itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TopDown.Windows.DragDrop
{
    /// <summary>
    /// Lets the user reorder the items of a ListView by dragging them. The ListView's ItemsSource
    /// must be an ObservableCollection of T. Setting ListView to null stops the dragging.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private ListView _listView;
        /// <summary>
        /// Press position, or null when the press missed every item or a drag has already started.
        /// </summary>
        private Point? _dragStart;
        /// <summary>
        /// Index of the pressed item, or -1 when the press missed every item.
        /// </summary>
        private int _dragIndex = -1;

        /// <summary>
        /// Raised on a drop; when no handler moves the item (Effects stays None) the manager moves it.
        /// </summary>
        public event EventHandler<ProcessDropEventArgs<T>> ProcessDrop;

        public event EventHandler DropFinished;

        /// <summary>
        /// With false the handlers' Effects choose the cursor; with true the system's drag cursors are kept.
        /// </summary>
        public bool UseDefaultCursors { get; set; } = true;

        /// <summary>
        /// Setting a new ListView unhooks every handler from the old one before hooking the new
        /// one, so no view gets the handlers twice or keeps them afterwards.
        /// </summary>
        public ListView ListView
        {
            get => _listView;
            set
            {
                if (_listView != null)
                {
                    _listView.AllowDrop = false;
                    _listView.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                    _listView.PreviewMouseMove -= OnPreviewMouseMove;
                    _listView.DragOver -= OnDragOver;
                    _listView.Drop -= OnDrop;
                    _listView.GiveFeedback -= OnGiveFeedback;
                }

                _listView = value;

                if (_listView != null)
                {
                    _listView.AllowDrop = true;
                    _listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                    _listView.PreviewMouseMove += OnPreviewMouseMove;
                    _listView.DragOver += OnDragOver;
                    _listView.Drop += OnDrop;
                    _listView.GiveFeedback += OnGiveFeedback;
                }
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragIndex = GetIndexUnder(e.OriginalSource as DependencyObject);
            // A press outside any item leaves no start point, so no drag can begin from it.
            _dragStart = _dragIndex < 0 ? (Point?)null : e.GetPosition(_listView);
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            var offset = e.GetPosition(_listView) - _dragStart.Value;
            // A drag begins only once the pointer passes the system minimum on either axis. For
            // example, with a 4-pixel minimum, a 3-pixel wobble stays a plain click.
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Cleared before the drag, so moves that arrive later do not start a second drag.
            _dragStart = null;
            var item = _listView.Items[_dragIndex] as T;
            if (item != null)
                System.Windows.DragDrop.DoDragDrop(_listView, item, DragDropEffects.Move | DragDropEffects.None);

            // Fires whenever the threshold was crossed, including when the pressed item was not a
            // T and no drag ran.
            DropFinished?.Invoke(this, EventArgs.Empty);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only data holding a T can be moved here; anything else gets the no-drop effect.
            e.Effects = e.Data.GetDataPresent(typeof(T)) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (UseDefaultCursors)
                return;

            // Shows SizeNS while a move is allowed and the no-entry cursor otherwise; setting
            // UseDefaultCursors to false stops WPF from replacing it.
            Mouse.SetCursor(e.Effects == DragDropEffects.Move ? Cursors.SizeNS : Cursors.No);
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var itemsSource = _listView.ItemsSource as ObservableCollection<T>;
            var item = e.Data.GetData(typeof(T)) as T;
            if (itemsSource == null || item == null)
                return;

            var oldIndex = itemsSource.IndexOf(item);
            var newIndex = GetIndexUnder(e.OriginalSource as DependencyObject);
            // A drop below the last item moves the item to the end.
            if (newIndex < 0)
                newIndex = itemsSource.Count - 1;

            // Dropping an item on its own row changes nothing and raises no ProcessDrop.
            if (oldIndex == newIndex)
                return;

            var args = new ProcessDropEventArgs<T>(itemsSource, item, oldIndex, newIndex, e.AllowedEffects);
            ProcessDrop?.Invoke(this, args);
            // A handler that moved the item sets Effects to Move; otherwise the manager moves it,
            // unless the item was not in the list. For example, with no handler, an item at index
            // 2 dropped on row 5 gives Move(2, 5), and rows 3 to 5 shift up by one.
            if (args.Effects == DragDropEffects.None && oldIndex >= 0)
            {
                itemsSource.Move(oldIndex, newIndex);
                args.Effects = DragDropEffects.Move;
            }

            // The final effect becomes the result that DoDragDrop returns to the drag source.
            e.Effects = args.Effects;
            e.Handled = true;
        }

        private int GetIndexUnder(DependencyObject element)
        {
            while (element != null && !(element is ListViewItem))
            {
                // Climbs from the hit element to its ListViewItem, using the logical tree for
                // content elements that are not Visuals, such as text runs.
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            // Returns -1 when no container was found, meaning the point is not over an item.
            return element == null ? -1 : _listView.ItemContainerGenerator.IndexFromContainer(element);
        }
    }
}
