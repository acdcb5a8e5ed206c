/*
 * Base for layers that wrap a child algorithm: each lifecycle call runs the base handling and then
 * passes to the child, so a call on the outermost layer reaches the whole chain.
 */
using TopDown.Messaging;
using System.Reactive;

namespace TopDown.Search;

public abstract class WrappingSearchAlgorithm : SearchAlgorithmBase
{
    public WrappingSearchAlgorithm(ISearchAlgorithm wrappedAlgorithm)
    {
        WrappedAlgorithm = wrappedAlgorithm;
    }

    protected ISearchAlgorithm WrappedAlgorithm { get; }

    public override void SearchStarting(IMessenger messenger)
    {
        base.SearchStarting(messenger);

        // A null child ends the forwarding here instead of throwing.
        WrappedAlgorithm?.SearchStarting(messenger);
    }

    public override void SearchEnded(IMessenger messenger)
    {
        base.SearchEnded(messenger);

        WrappedAlgorithm?.SearchEnded(messenger);
    }
}
