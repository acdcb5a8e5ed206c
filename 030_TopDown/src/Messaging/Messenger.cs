using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Messaging
{
    /// <summary>
    /// Provides support to send and receive messages.
    /// </summary>
    public class Messenger : IMessenger
    {
        // Stores the recipients
        private readonly ConcurrentDictionary<Type, List<IFancyAction>> _recipients;

        /// <summary>
        /// Initializes a new instance of the <see cref="Messenger"/> class.
        /// </summary>
        public Messenger() => _recipients = new ConcurrentDictionary<Type, List<IFancyAction>>();

        /// <summary>
        /// Registers a recipient for a type of message <typeparamref name="TMessage"/>. The action parameter will be
        /// executed when a corresponding message is sent.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that the recipient accepts.</typeparam>
        /// <param name="recipient">The recipient.</param>
        /// <param name="action">The action that will be invoked when a corresponding message is sent.</param>
        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            // Recipients are keyed by the exact generic type. A message sent as a derived or base
            // type reaches only handlers registered for that type.
            Type t = typeof(TMessage);

            FancyAction<TMessage> fancyAction = new FancyAction<TMessage>(action);
            // Registering the same action twice adds it twice, and it then runs twice per message.
            // The recipient argument is not stored.
            lock (_recipients)
            {
                _recipients.AddOrUpdate(t, new List<IFancyAction>{fancyAction}, (key, oldValue) =>
                {
                    oldValue.Add(fancyAction);
                    return oldValue;
                });
            }
        }

        public bool HasRecipientsForMessage<T>()
        {
            // This is true once any handler has been registered for the type, because handlers are
            // never removed.
            return _recipients.ContainsKey(typeof(T));
        }

        /// <summary>
        /// Sends a message to corresponding recipient(s). The message will reach any recipient that is registered for the
        /// message's type.
        /// </summary>
        /// <typeparam name="TMessage">The type of message that will be sent.</typeparam>
        /// <param name="message">The actual message to send (i.e. "Hello World").</param>
        public void Send<TMessage>(TMessage message) where TMessage : class
        {
            Type t = typeof(TMessage);

            List<IFancyAction> list = null;
            lock (_recipients)
            {
                if (_recipients.ContainsKey(t))
                {
                    // A copy is taken so that handlers run outside the lock, and so that handlers
                    // registered while sending do not disturb the loop.
                    list = _recipients[t].Take(_recipients[t].Count()).ToList();
                }
            }

            if (list != null)
            {
                foreach (IFancyAction action in list)
                {
                    action?.ExecuteWithObject(message);
                }
            }
        }

        private interface IFancyAction
        {
            /// <summary>
            /// Executes an action on the object.
            /// </summary>
            void ExecuteWithObject(object parameter);
        }

        /// <summary>
        /// Wraps a typed Action so that it can be invoked with an untyped parameter.
        /// </summary>
        /// <typeparam name="T">The type of parameter that the delegate will accept.</typeparam>
        private class FancyAction<T> : IFancyAction
        {
            // A reference to the Action's method
            private readonly Action<T> _action;

            public FancyAction(Action<T> action) => _action = action;


            /// <summary>
            /// Executes an action on the object.
            /// </summary>
            public void ExecuteWithObject(object parameter)
            {
                // The cast cannot fail for messages from Send, because the list is chosen by
                // typeof(TMessage).
                _action.Invoke((T)parameter);
            }
        }
    }
}
