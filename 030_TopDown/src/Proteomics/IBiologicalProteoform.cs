using System.Collections.Generic;

namespace TopDown.Proteomics
{
    /// <summary>
    /// Ties a chemical proteoform to its isoform, its start and end positions and the sequence
    /// features applied to it.
    /// </summary>
    public interface IBiologicalProteoform
    {
        IProteinIsoformSummary Isoform { get; }

        IChemicalProteoform ChemicalProteoform { get; }

        int StartIndex { get; }

        int EndIndex { get; }

        string Description { get; }

        ICollection<IProteinFeature> AppliedSequenceFeatures { get; }
    }
}
