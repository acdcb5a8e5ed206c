/*
 * Declares a disposable loader that accepts protein entries and has a separate Commit call.
 */
using System;
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Search.Apc
{
    public interface IApcDatabaseLoader : IDisposable
    {
        void LoadProteinEntries(IEnumerable<IProteinEntry> proteinEntries);
        void Commit();
    }
}
