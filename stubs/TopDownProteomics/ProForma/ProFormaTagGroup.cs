// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.ProForma
{
    /// <summary>
    /// A modification shared by several places, written "[desc#name]" at the first and "[#name]" at
    /// the others (e.g. cross-links "#XL1"). The group carries the descriptor itself.
    /// </summary>
    public class ProFormaTagGroup : ProFormaDescriptor
    {
        public ProFormaTagGroup(string name, ProFormaKey key, ProFormaEvidenceType evidenceType, string value, IList<ProFormaMembershipDescriptor> members)
            : base(key, evidenceType, value)
        {
            Name = name;
            Members = members ?? new List<ProFormaMembershipDescriptor>();
        }

        public string Name { get; }
        public IList<ProFormaMembershipDescriptor> Members { get; }
    }
}
