/*
 * Pairs a header string with a sequence string in a positional record, compared by value.
 */
using System;

namespace TopDown.IO.Fasta
{
    /// <summary>
    /// Any use of this type draws an obsolete-type warning at build time.
    /// </summary>
    [Obsolete]
    public record class FastaEntry(string Header, string Sequence);
}
