using System.Collections.Generic;
using TopDown.Database.CandidateWarehouse;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    /// <summary>
    /// Storage row for one isoform of an entry.
    /// </summary>
    public class ProteinIsoformNh
    {
        #region Public Properties

        /// <summary>
        /// Builds an instance holding only an id, with every other field left default.
        /// </summary>
        public static ProteinIsoformNh CreateDummyIsoform(int id)
        {
            return new ProteinIsoformNh
            {
                Id = id
            };
        }

        public static ProteinIsoformNh Wrap(ProteinIsoform isoform, ProteinEntryNh entry)
        {
            return new ProteinIsoformNh
            {
                AccessionNumber = isoform.AccessionNumber,
                Entry = entry,
                Sequence = isoform.Sequence,
                Description = isoform.Description,
                IsSubsequence = isoform.IsSubsequence,
                PriorWeight = isoform.PriorWeight
            };
        }

        /// <summary>
        /// The isoform is created through the entry by accession number, so the entry owns it;
        /// features and candidates are not copied.
        /// </summary>
        public ProteinIsoform Map(ProteinEntry entry)
        {
            ProteinIsoform isoform = entry.CreateIsoform(AccessionNumber);
            isoform.Sequence = Sequence;
            isoform.Description = Description;
            isoform.IsSubsequence = IsSubsequence;
            isoform.PriorWeight = PriorWeight;
            return isoform;
        }

        public int Id { get; set; }
        public string AccessionNumber { get; set; }
        public ProteinEntryNh Entry { get; set; }
        /// <summary>
        /// Features and candidate sequences are only mapped by the WithCandidates maps.
        /// </summary>
        public ICollection<IsoformProteinFeatureNh> Features { get; set; }
        public ICollection<CandidateIsoformSequenceNh> CandidateIsoformSequences { get; set; }
        public string Sequence { get; set; }
        public string Description { get; set; }
        public bool IsSubsequence { get; set; }
        public double PriorWeight { get; set; }

        #endregion Public Properties
    }
}
