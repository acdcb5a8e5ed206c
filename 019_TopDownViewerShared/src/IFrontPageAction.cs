using System.Windows.Input;
using System.Windows.Media;

namespace TopDown.Viewer.Shared
{
    /// <summary>
    /// Interface for front-page action display.
    /// </summary>
    public interface IFrontPageAction
    {
        /// <summary>
        /// Gets display title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets display description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets whether button is enabled.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets button image.
        /// </summary>
        ImageSource ImageSource { get; }

        /// <summary>
        /// Gets click command.
        /// </summary>
        ICommand ExecuteCommand { get; }
    }
}
