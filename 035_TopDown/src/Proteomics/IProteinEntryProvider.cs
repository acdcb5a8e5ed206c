using System;
using System.Collections.Generic;
using System.Threading;

namespace TopDown.Proteomics
{
    /// <summary>Defines an object capable of providing instances of <see cref="IProteinEntry"/>.</summary>
    public interface IProteinEntryProvider : IDisposable
    {
        /// <summary>Occurs when an invalid protein entry is found.</summary>
        event EventHandler<InvalidProteinEntryArgs> InvalidEntry;

        /// <summary>
        /// Accepts cancellation, like the entry stream.
        /// </summary>
        int GetEntryCount(CancellationToken token = default);

        /// <summary>
        /// Returns null when no entry has the given accession number.
        /// </summary>
        IProteinEntry? GetProteinEntry(string accessionNumber);

        /// <summary>
        /// Entries are streamed; progress may be null, and invalid entries are reported through
        /// InvalidEntry.
        /// </summary>
        IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
