using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Tools
{
    /// <summary>
    /// A RESID string taken apart: the bare sequence, one RESID modification feature per modified
    /// residue, and the residue indexes that carry a custom mass.
    /// </summary>
    public class SequenceModificationInfo
    {
        public string Sequence { get; set; }

        public List<ProteinFeature> Features { get; } = new List<ProteinFeature>();

        public List<CustomMassIndexPair> CustomModificationIndexes { get; } = new List<CustomMassIndexPair>();
    }
}
