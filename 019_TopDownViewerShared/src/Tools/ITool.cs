using System;
using System.Windows;
using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Tools
{
    /// <summary>
    /// Interface for an analysis tool for the viewer.
    /// </summary>
    public interface ITool : IDisposable
    {
        /// <summary>
        /// Gets the display name of the tool.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of the tool.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Initialize the data elements.
        /// </summary>
        /// <param name="factory">Access to the underlying data set.</param>
        void Initialize(IReadOnlyDataSetProvider factory);

        /// <summary>
        /// Gets a WPF Framework Element.
        /// </summary>
        /// <returns>A framework element to be passed to the viewer for arranging and displaying.</returns>
        FrameworkElement GetFrameworkElement();

        /// <summary>
        /// Whether the tool should consider itself "modal," i.e. whether it takes over functioning and prevents user interaction.
        /// </summary>
        bool ShowRunCancel { get; }

        /// <summary>
        /// Runs the specified analysis tool.
        /// </summary>
        /// <returns>A string with a status report to be displayed to the user.</returns>
        string Run();

        /// <summary>
        /// Cancels any long-running presently executing tasks.
        /// </summary>
        void Cancel();
    }
}
