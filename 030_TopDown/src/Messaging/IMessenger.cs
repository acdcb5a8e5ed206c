using System;

namespace TopDown.Messaging
{
    /// <summary>
    /// Sends messages to the recipients registered for their type.
    /// </summary>
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);

        bool HasRecipientsForMessage<T>();

        void Send<TMessage>(TMessage message) where TMessage : class;
    }
}
