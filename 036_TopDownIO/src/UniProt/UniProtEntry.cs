using System.Collections.Generic;

namespace TopDown.IO.UniProt
{
    /// <summary>
    /// One UniProt entry as read from UniProt XML: names, accessions, organism, comments,
    /// isoforms, features and the displayed sequence.
    /// </summary>
    public class UniProtEntry
    {
        /// <summary>
        /// The entry name, e.g. "HBA_HUMAN".
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// True for Swiss-Prot (reviewed) entries, false for TrEMBL.
        /// </summary>
        public bool Reviewed { get; set; }

        /// <summary>
        /// Primary accession first.
        /// </summary>
        public IList<string> AccessionNumbers { get; set; } = new List<string>();

        public UniProtName RecommendedName { get; set; }

        public ICollection<UniProtXmlGene> Genes { get; set; } = new List<UniProtXmlGene>();

        /// <summary>
        /// The NCBI taxonomy id of the organism, null when not given.
        /// </summary>
        public int? TaxonId { get; set; }

        public ICollection<UniProtComment> Comments { get; set; } = new List<UniProtComment>();

        public ICollection<UniProtIsoform> Isoforms { get; set; } = new List<UniProtIsoform>();

        public ICollection<UniProtFeature> Features { get; set; } = new List<UniProtFeature>();

        public string Sequence { get; set; }

        /// <summary>
        /// The sequence mass in daltons as the file gives it.
        /// </summary>
        public int SequenceMass { get; set; }
    }
}
