/*
 * Declares a disposable reporting loader whose only member is Commit.
 */
using System;

namespace TopDown.Reporting
{
    public interface IReportingLoader : IDisposable
    {
        void Commit();
    }
}
