// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System.Collections.Generic;

namespace TopDownProteomics.Biochemistry
{
    /// <summary>Looks residues up by their one-letter symbol.</summary>
    public interface IResidueProvider
    {
        IResidue GetResidue(char symbol);
        IEnumerable<IResidue> GetResidues();
    }
}
