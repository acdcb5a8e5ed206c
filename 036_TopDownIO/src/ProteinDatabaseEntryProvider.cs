/*
 * Serves protein entries from a database file by re-running the inherited parser over FilePath
 * each time entries are requested. No parsed data or open handles are kept between calls, and
 * Dispose does nothing. A lookup by accession scans entries until the first exact match. Bulk
 * enumeration yields entries lazily, stops on cancellation, and reports progress against a total
 * taken from a separate summary pass over the file.
 */
using System.Collections.Generic;
using TopDown.Proteomics;
using TopDown.Search;
using System;
using System.Threading;
using TopDown.Tools;

namespace TopDown.IO;
public class ProteinDatabaseEntryProvider : ProteinDatabaseParser, IProteinEntryProvider, IDisposable
{
    /// <summary>
    /// Raised when parsing fails during an accession lookup; the caught exception is wrapped in the
    /// event arguments.
    /// </summary>
    public event EventHandler<InvalidProteinEntryArgs>? InvalidEntry;

    public ICoreInformationProvider InformationProvider { get; private set; }
    public IUniprotModificationMapper PtmProvider { get; private set; }
    public string FilePath { get; private set; }
    /// <summary>
    /// Whether to ensure the protein entry has an initial methionine in the protein sequence.
    /// </summary>
    public bool EnsureInitialMethionine { get; private set; }

    public ProteinDatabaseEntryProvider(string filePath, ICoreInformationProvider informationProvider,
        IUniprotModificationMapper mapper, bool ensureInitialMethionine)
    {
        InformationProvider = informationProvider;
        PtmProvider = mapper;
        EnsureInitialMethionine = ensureInitialMethionine;
        FilePath = filePath;
    }

    public int GetEntryCount(CancellationToken token = default)
    {
        // Each call runs a fresh summary pass over the file.
        return GetSummary(FilePath, token).TotalEntries;
    }

    public void Dispose()
    {
        //No resources to dispose.
    }

    /// <summary>
    /// Returns the first entry whose accession number matches exactly. When nothing matches, or
    /// when parsing throws partway through, this throws a TopDownException, and only the failure
    /// case first raises InvalidEntry.
    /// </summary>
    IProteinEntry IProteinEntryProvider.GetProteinEntry(string accessionNumber)
    {
        try
        {
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (IProteinEntryInfo info in Parse(FilePath, InformationProvider, PtmProvider, EnsureInitialMethionine))
            {
                if (info.ProteinEntry != null && info.ProteinEntry.AccessionNumber == accessionNumber)
                {
                    return info.ProteinEntry;
                }
            }
        }
        catch(Exception ex)
        {
            InvalidEntry?.Invoke(this, new InvalidProteinEntryArgs(ex));
        }

        throw new TopDownException("Can't find protein entry with accession number '" + accessionNumber + "'.");
    }

    public IEnumerable<IProteinEntry> GetProteinEntries(CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        // The count pass is called without the token, so cancellation is only checked between
        // parsed entries.
        int total = GetEntryCount();
        int count = 0;
        foreach (IProteinEntryInfo info in Parse(FilePath, InformationProvider, PtmProvider, EnsureInitialMethionine))
        {
            if (cancellationToken.IsCancellationRequested)
            {
                // Cancellation ends the enumeration quietly instead of throwing.
                break;
            }

            if(info.ProteinEntry != null)
            {
                yield return info.ProteinEntry;
            }

            // Every parsed info advances the count, including infos without an entry, so progress
            // stays in step with the summary total.
            Utility.IncrementAndReportProgress(progress, total, ref count);
        }
    }
}
