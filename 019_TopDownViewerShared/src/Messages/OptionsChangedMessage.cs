namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Sent when the viewer options change.
    /// </summary>
    public class OptionsChangedMessage
    {
    }
}
