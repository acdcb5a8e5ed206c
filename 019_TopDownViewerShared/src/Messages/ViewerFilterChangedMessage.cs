namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Sent when a page picks another false-discovery-rate cutoff, so every page filters alike.
    /// </summary>
    public class ViewerFilterChangedMessage
    {
        public double FdrCutoff { get; set; }
    }
}
