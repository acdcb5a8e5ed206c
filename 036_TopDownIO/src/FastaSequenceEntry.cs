/*
 * Holds one parsed FASTA record, with an accession that may be null, the header description and
 * the residue sequence, as read by FastaAccessionMapper.
 */
using TopDown.IO.Fasta;

namespace TopDown.IO
{
    public class FastaSequenceEntry
    {
        public FastaSequenceEntry(string? accessionNumber, string description, string sequence)
        {
            this.AccessionNumber = accessionNumber;
            this.Description = description;
            this.Sequence = sequence;
        }

        public string? AccessionNumber { get; set; }

        public string Description { get; set; }

        public string Sequence { get; set; }
    }
}
