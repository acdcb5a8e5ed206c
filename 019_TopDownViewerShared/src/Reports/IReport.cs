namespace TopDown.Viewer.Shared.Reports
{
    /// <summary>
    /// Interface for reports that can be generated from the viewer.
    /// The first tool creates an OpenXML spreadsheet, but there should be
    /// more to come.
    /// </summary>
    public interface IReport
    {
        /// <summary>
        /// Gets the name of the tool that the user should see.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of what the tool should do.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Execute the tool.
        /// </summary>
        /// <returns>The name of the file that was generated, or the message to display.</returns>
        string Run(double falseDiscoveryRateCutoff);
    }
}
