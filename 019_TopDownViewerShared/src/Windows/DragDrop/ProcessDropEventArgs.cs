using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace TopDown.Windows.DragDrop
{
    /// <summary>
    /// A drop of one item of a list onto another place in the same list. A handler that does the
    /// move itself says so by setting Effects to Move.
    /// </summary>
    public class ProcessDropEventArgs<T> : EventArgs where T : class
    {
        internal ProcessDropEventArgs(ObservableCollection<T> itemsSource, T dataItem, int oldIndex, int newIndex, DragDropEffects allowedEffects)
        {
            ItemsSource = itemsSource;
            DataItem = dataItem;
            OldIndex = oldIndex;
            NewIndex = newIndex;
            AllowedEffects = allowedEffects;
        }

        public ObservableCollection<T> ItemsSource { get; }

        public T DataItem { get; }

        public int OldIndex { get; }

        public int NewIndex { get; }

        public DragDropEffects AllowedEffects { get; }

        public DragDropEffects Effects { get; set; } = DragDropEffects.None;
    }
}
