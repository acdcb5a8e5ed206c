using System;

namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Interface for sending and receiving IMessageHandler.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Register a message recipient.
        /// </summary>
        /// <param name="recipient">The IMessageHandler that should receive messages.</param>
        /// <param name="action">The action that will be executed before the message is processed.</param>
        /// <typeparam name="TMessage">The type of the message.</typeparam>
        void Register<TMessage>(object recipient, Action<TMessage> action);
    }
}
