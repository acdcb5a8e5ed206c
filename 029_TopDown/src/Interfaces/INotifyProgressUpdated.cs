/*
 * Two event contracts for progress updates: one plain, and one whose event args carry a typed
 * status.
 */
using System;

namespace TopDown.Interfaces
{
    public interface INotifyProgressUpdated
    {
        event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
    }

    public interface INotifyProgressUpdated<TStatus>
    {
        event EventHandler<ProgressUpdatedEventArgs<TStatus>> ProgressUpdated;
    }
}
