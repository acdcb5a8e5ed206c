/*
 * Declares a disposable asynchronous loader for targets and search results, each tied to an
 * instrument data file. Decoys load by default, and Commit is synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TopDown.MassSpectrometry;

namespace TopDown.Search.PufDb
{
    public interface IPufDbLoader : IDisposable
    {
        Task LoadTargets(IEnumerable<ITarget> targets, IInstrumentDataFile file);
        Task LoadSearchResults(IEnumerable<ITargetHitsPair> targetHitsPairs, IInstrumentDataFile file, ISearch search, bool loadDecoys = true);
        void Commit();
    }
}
