using System;
using System.Collections.Generic;
using System.Threading;
using TopDown.Messaging;
using TopDown.Proteomics;

namespace TopDown.Search
{
    /// <summary>
    /// Gives the candidate isoform sequences (full length and sub-sequences) to expand into
    /// candidate proteoforms.
    /// </summary>
    public interface ICandidateIsoformSequenceProvider
    {
        IEnumerable<ICandidateIsoformSequence> GetCandidateIsoformSequences(IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null);
    }
}
