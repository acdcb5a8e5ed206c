// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using TopDownProteomics.ProForma;

namespace TopDownProteomics.IO.Sequence
{
    /// <summary>One record of a FASTA-style file whose sequences are ProForma text.</summary>
    public class ProFormaSequenceEntry
    {
        public ProFormaSequenceEntry(string? accessionNumber, string description, ProFormaTerm proFormaTerm)
        {
            AccessionNumber = accessionNumber;
            Description = description;
            ProFormaTerm = proFormaTerm;
        }

        /// <summary>Null when the header is not of the "xx|ACCESSION|description" form.</summary>
        public string? AccessionNumber { get; }
        public string Description { get; }
        public ProFormaTerm ProFormaTerm { get; }
    }
}
