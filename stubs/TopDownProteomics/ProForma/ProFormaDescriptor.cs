// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
namespace TopDownProteomics.ProForma
{
    /// <summary>A key, its vocabulary and its value (an accession keeps its prefix, e.g. "UNIMOD:35").</summary>
    public class ProFormaDescriptor : IProFormaDescriptor
    {
        public ProFormaDescriptor(string value)
            : this(ProFormaKey.Name, ProFormaEvidenceType.None, value)
        {
        }

        public ProFormaDescriptor(ProFormaKey key, string value)
            : this(key, ProFormaEvidenceType.None, value)
        {
        }

        public ProFormaDescriptor(ProFormaKey key, ProFormaEvidenceType evidenceType, string value)
        {
            Key = key;
            EvidenceType = evidenceType;
            Value = value;
        }

        public ProFormaKey Key { get; }
        public ProFormaEvidenceType EvidenceType { get; }
        public string Value { get; }

        public override string ToString() => ProFormaWriter.WriteDescriptor(this);
    }
}
