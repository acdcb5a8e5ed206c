using System.Windows;
using System.Windows.Media;
using TopDown.Viewer.Shared.Messages;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interface for an ion viewer.
    /// </summary>
    public interface IViewer : IMessageHandler
    {
        /// <summary>
        /// Gets a unique name for the viewer.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the image associated with the display.
        /// </summary>
        ImageSource ImageSource { get; }

        /// <summary>
        /// Gets or sets control visibility. 
        /// </summary>
        Visibility Visibility { get; set; }
    }
}
