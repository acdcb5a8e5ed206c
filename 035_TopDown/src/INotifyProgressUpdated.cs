using System;

namespace TopDown
{
    /// <summary>
    /// This event-interface system can be applied to all classes that
    /// are interested in telling the main user interface how many tasks
    /// it has completed.
    /// </summary>
    public interface INotifyProgressUpdated
    {
        /// <summary>
        /// Any event that wants to let the deal with communication on the progress of
        /// a task such as ionization, loading files or simply to track a process.
        /// </summary>
        event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
    }

    /// <summary>
    /// This event-interface system can be applied to all classes that
    /// are interested in understanding how many tasks have been
    /// completed, including a status variable that typifies the kind
    /// of activity that is delaying the finalization of a process.
    /// </summary>
    /// <typeparam name="TStatus">Arbitrary type to help to communicate the status</typeparam>
    public interface INotifyProgressUpdated<TStatus>
    {
        /// <summary>
        /// Any event that wants to let the deal with communication on the progress of
        /// a task such as ionization, loading files or simply to track a process and 
        /// also want to communicate what is the status.
        /// </summary>
        event EventHandler<ProgressUpdatedEventArgs<TStatus>> ProgressUpdated;
    }
}
