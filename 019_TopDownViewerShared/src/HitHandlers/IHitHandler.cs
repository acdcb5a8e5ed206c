using System.Windows.Media;
using TopDown.Viewer.Shared.Providers;
using TopDown.Proteomics;

namespace TopDown.Viewer.Shared.HitHandlers
{
    /// <summary>
    /// Interface for handling user interactions with a selected on an ion viewer.
    /// </summary>
    public interface IHitHandler
    {
        /// <summary>
        /// Gets the display name.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the display description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the handler image.
        /// </summary>
        ImageSource ImageSource { get; }

        /// <summary>
        /// Handle selected hit.
        /// </summary>
        /// <param name="dataSetProvider">Provider of data for the user interaction.</param>
        /// <param name="proteoform">Selected proteoform summary.</param>
        /// <param name="hitId">The identification unique ID.</param>
        void HandleHit(IReadOnlyDataSetProvider dataSetProvider, IChemicalProteoform proteoform, int hitId);
    }
}
