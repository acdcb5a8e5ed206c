using System.Collections.ObjectModel;
using System.ComponentModel;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Tools
{
    /// <summary>
    /// Interface for the elements of the expandable ions tree view (a.k.a. "Head-Up Display," or HUD).
    /// </summary>
    public interface ITreeViewItemViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the ID of the result set item.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the children.
        /// </summary>
        ObservableCollection<ITreeViewItemViewModel> Children { get; }

        /// <summary>
        /// Gets the summary provider.
        /// </summary>
        IReadOnlyDataSetProvider SummaryProvider { get; }

        /// <summary>
        /// Gets or sets whether we can drop on to this item.
        /// </summary>
        bool AllowDrop { get; set; }

        /// <summary>
        /// Gets or sets whether the tree is expanded or not.
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets whether the tree item has been selected or not.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets whether the tree item is presently being processed.
        /// </summary>
        bool IsWorking { get; set; }

        /// <summary>
        /// Gets or sets whether the item has been queued to process.
        /// </summary>
        bool IsQueued { get; set; }

        /// <summary>
        /// Gets the name to display.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        ITreeViewItemViewModel Parent { get; }

        /// <summary>
        /// Finds a child item based on id.
        /// </summary>
        /// <param name="id">Unique identifier of desired child item.</param>
        ITreeViewItemViewModel FindChild(int id);
        
        /// <summary>
        /// Whether the item can be processed and sent to a viewer.
        /// </summary>
        bool CanProcess { get; }

        /// <summary>
        /// Whether the result set can be removed from the underlying data source.
        /// </summary>
        bool CanRemoveTargets { get; }

        /// <summary>
        /// Whether the results of the result set be removed from the underlying data source.
        /// </summary>
        bool CanRemoveResults { get; }

        /// <summary>
        /// Method to send a context changed message.
        /// </summary>
        /// <param name="messageType">Message type to send.</param>
        void SendContextChangedMessage(ContextChangedType messageType);
    }
}
