using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Sent once a result file is open; carries its data set provider to every registered page.
    /// </summary>
    public class ProjectOpenedMessage
    {
        public ProjectOpenedMessage(IReadOnlyDataSetProvider dataSetProvider)
        {
            DataSetProvider = dataSetProvider;
        }

        public IReadOnlyDataSetProvider DataSetProvider { get; }
    }
}
