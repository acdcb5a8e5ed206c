/*
 * Delivers default-Messenger messages to registered handlers only while the control is both loaded
 * and has its template applied. Register stores one handler per message type and subscribes
 * CacheMessage. CacheMessage runs the handler at once when visible and otherwise queues the
 * message. Loaded and OnApplyTemplate each try to flush the queue, which succeeds only once both
 * have happened, and Unloaded makes messages queue again. Subclasses override DisplayName and
 * ImageSource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using TopDown.Viewer.Shared.Messages;

namespace TopDown.Viewer.Shared.Viewers
{
    public class ViewerBase : UserControl, IViewer, IMessageHandler, INotifyPropertyChanged
    {
        private bool _templateApplied;
        private bool _loaded;
        /// <summary>
        /// Pending messages in arrival order, at most one per type. A list keeps a defined flush
        /// order, which a dictionary does not guarantee.
        /// </summary>
        private readonly List<KeyValuePair<Type, object>> _messageQueue = new List<KeyValuePair<Type, object>>();
        /// <summary>
        /// Handler per message type. The non-generic MessageProcessor base lets processors for
        /// different message types share one dictionary.
        /// </summary>
        private readonly Dictionary<Type, MessageProcessor> _actionCache = new Dictionary<Type, MessageProcessor>();

        public ViewerBase()
        {
            
            // Loaded can come before or after OnApplyTemplate, so both paths attempt the flush.
            Loaded += (sender, args) =>
            {
                _loaded = true;
                SendMessagesIfUserVisible();
            };
            
            // _templateApplied is never reset, so after an unload and reload only Loaded is needed
            // to resume delivery.
            Unloaded += (sender, args) =>
            {
                _loaded = false;
            };
        }

        #region Implementation of IViewer

        /// <summary>
        /// Two instances of the same viewer class share this id.
        /// </summary>
        public string UniqueId => GetType().Name;

        public virtual string DisplayName => "Unknown Viewer";

        private bool IsUserVisible => _loaded && _templateApplied;

        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Overrides of FrameworkElement

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _templateApplied = true;
            SendMessagesIfUserVisible();
        }


        #endregion

        #region Message Handling

        /// <summary>
        /// Only the first action registered for a type is kept, and later calls with that type
        /// leave it in place. The Messenger subscription uses this control as the recipient.
        /// </summary>
        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            var type = typeof (TMessage);
            if (!_actionCache.ContainsKey(type))
                _actionCache.Add(type, new MessageProcessor<TMessage>(action));
            
            Messenger.Default.Register<TMessage>(this, CacheMessage);
        }

        /// <summary>
        /// While hidden, only the newest message of each registered type is kept. For example,
        /// with queue [A1, B1], a new A2 leaves [B1, A2].
        /// </summary>
        private void CacheMessage<TMessage>(TMessage message)
        {
            var type = typeof(TMessage);
            if (IsUserVisible)
            {
                _actionCache[type].ProcessMessage(message);
            }
            else
            {
                for (var i = 0; i < _messageQueue.Count; i++)
                {
                    if (_messageQueue[i].Key == type)
                    {
                        _messageQueue.RemoveAt(i);
                        break;
                    }
                }
                _messageQueue.Add(new KeyValuePair<Type, object>(type, message));
            }
        }

        /// <summary>
        /// Runs queued messages in queue order and then empties the queue. While the control is
        /// hidden it does nothing and leaves the queue intact.
        /// </summary>
        private void SendMessagesIfUserVisible()
        {
            if (IsUserVisible)
            {
                foreach (var entry in _messageQueue)
                {
                    var type = entry.Key;
                    // The lookup uses the type the message was registered under.
                    _actionCache[type].ProcessMessage(entry.Value);
                }
                _messageQueue.Clear();
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Non-generic base so that processors of any message type fit one dictionary value type.
        /// </summary>
        private abstract class MessageProcessor
        {
            public abstract void ProcessMessage(object message);
        }

        private class MessageProcessor<T> : MessageProcessor
        {
            private readonly Action<T> _action;
            public MessageProcessor(Action<T> action)
            {
                _action = action;
            }

            /// <summary>
            /// Processes a specific message type.
            /// </summary>
            /// <param name="message">The messsage to process.</param>
            public override void ProcessMessage(object message)
            {
                // The cast matches because a message is only ever stored and looked up under the
                // type it was registered with.
                var workingMessage = (T)message;
                _action(workingMessage);
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Default icon. Each read creates a new BitmapImage.
        /// </summary>
        public virtual ImageSource ImageSource => new BitmapImage(new Uri("/ProSightExpress.Contracts;component/Images/pencil_white.png", UriKind.Relative));

        /// <summary>
        /// Explicit interface member that forwards to UIElement.Visibility, so IViewer callers can
        /// show or hide the control.
        /// </summary>
        Visibility IViewer.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        #endregion

    }
}
