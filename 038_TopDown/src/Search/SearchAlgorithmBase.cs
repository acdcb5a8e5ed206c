/*
 * Base class whose search start and end hooks do nothing unless overridden.
 */
using TopDown.Messaging;

namespace TopDown.Search
{
    public abstract class SearchAlgorithmBase
    {
        public virtual void SearchStarting(IMessenger messenger)
        {
        }

        public virtual void SearchEnded(IMessenger messenger)
        {
        }
    }
}
