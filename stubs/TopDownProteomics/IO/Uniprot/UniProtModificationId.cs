// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.IO.Uniprot
{
    /// <summary>The identifier UniProt gives a modification feature (its "PTM-nnnn" accession or its description text).</summary>
    public class UniProtModificationId
    {
        public UniProtModificationId(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override string ToString() => Id;
    }
}
