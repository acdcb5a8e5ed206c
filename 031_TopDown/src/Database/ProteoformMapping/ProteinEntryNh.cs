using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    /// <summary>
    /// Persistent form of a ProteinEntry. Only UniProtId, AccessionNumber, Description, TaxonId and
    /// PriorWeight cross between the two types; Id, Isoforms and CrossReferences stay on this side.
    /// </summary>
    public class ProteinEntryNh
    {
        /// <summary>
        /// Sets only Id, leaving the other fields at their defaults and the collections null.
        /// </summary>
        public static ProteinEntryNh CreateDummyEntry(int id)
        {
            return new ProteinEntryNh
            {
                Id = id
            };
        }

        /// <summary>
        /// Id stays 0 and both collections stay null.
        /// </summary>
        public static ProteinEntryNh Wrap(ProteinEntry entry)
        {
            return new ProteinEntryNh
            {
                UniProtId = entry.UniProtId,
                AccessionNumber = entry.AccessionNumber,
                Description = entry.Description,
                TaxonId = entry.TaxonId,
                PriorWeight = entry.PriorWeight
            };
        }

        public int Id { get; set; }
        public string UniProtId { get; set; }
        public string AccessionNumber { get; set; }
        public ICollection<ProteinIsoformNh> Isoforms { get; set; }
        public ICollection<CrossReferenceNh> CrossReferences { get; set; }
        public string Description { get; set; }
        public int TaxonId { get; set; }
        public double PriorWeight { get; set; }

        /// <summary>
        /// Isoforms and cross-references are not carried over.
        /// </summary>
        public ProteinEntry Map()
        {
            return new ProteinEntry
            {
                UniProtId = UniProtId,
                AccessionNumber = AccessionNumber,
                Description = Description,
                TaxonId = TaxonId,
                PriorWeight = PriorWeight
            };
        }
    }
}
