using System;
using GalaSoft.MvvmLight.Messaging;

namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Hands registrations straight to the default Messenger, for windows that have no viewer page
    /// to queue their messages.
    /// </summary>
    public class DefaultMessageHandler : IMessageHandler
    {
        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Messenger.Default.Register(recipient, action);
        }
    }
}
