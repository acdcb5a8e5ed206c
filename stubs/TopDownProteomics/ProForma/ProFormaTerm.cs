// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.ProForma
{
    /// <summary>A parsed or built ProForma sequence: residues plus every kind of modification placement.</summary>
    public class ProFormaTerm
    {
        public ProFormaTerm(string sequence,
            IList<ProFormaTag>? tags = null,
            IList<ProFormaDescriptor>? nTerminalDescriptors = null,
            IList<ProFormaDescriptor>? cTerminalDescriptors = null,
            IList<ProFormaDescriptor>? labileDescriptors = null,
            IList<ProFormaUnlocalizedTag>? unlocalizedTags = null,
            IList<ProFormaTagGroup>? tagGroups = null,
            IList<ProFormaGlobalModification>? globalModifications = null)
        {
            Sequence = sequence;
            Tags = tags;
            NTerminalDescriptors = nTerminalDescriptors;
            CTerminalDescriptors = cTerminalDescriptors;
            LabileDescriptors = labileDescriptors;
            UnlocalizedTags = unlocalizedTags;
            TagGroups = tagGroups;
            GlobalModifications = globalModifications;
        }

        public string Sequence { get; }
        public IList<ProFormaTag>? Tags { get; }
        public IList<ProFormaDescriptor>? NTerminalDescriptors { get; }
        public IList<ProFormaDescriptor>? CTerminalDescriptors { get; }
        public IList<ProFormaDescriptor>? LabileDescriptors { get; }
        public IList<ProFormaUnlocalizedTag>? UnlocalizedTags { get; }
        public IList<ProFormaTagGroup>? TagGroups { get; }
        public IList<ProFormaGlobalModification>? GlobalModifications { get; }

        public override string ToString() => new ProFormaWriter().WriteString(this);
    }
}
