/*
 * Immutable text payload for status updates sent through the messenger.
 */
namespace TopDown.Messaging
{
    public class StatusMessage
    {
        public StatusMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
