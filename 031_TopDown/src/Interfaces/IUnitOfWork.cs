using System;

namespace TopDown.Interfaces
{
    /// <summary>
    /// A repository's transaction: writes are kept until Commit and dropped by Rollback
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        void CreateTransaction();

        void Commit();

        void Rollback();
    }
}
