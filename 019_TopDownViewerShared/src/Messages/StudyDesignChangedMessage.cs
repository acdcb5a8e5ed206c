using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Sent when the study design (categories, data files) was saved; the pages reload from the provider.
    /// </summary>
    public class StudyDesignChangedMessage
    {
        public StudyDesignChangedMessage(IReadOnlyDataSetProvider dataSetProvider)
        {
            DataSetProvider = dataSetProvider;
        }

        public IReadOnlyDataSetProvider DataSetProvider { get; }
    }
}
