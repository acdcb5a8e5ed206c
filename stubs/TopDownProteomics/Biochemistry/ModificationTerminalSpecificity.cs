// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;

namespace TopDownProteomics.Biochemistry
{
    /// <summary>
    /// Which protein termini a modification may sit on; flags, Both = N | C. None is a residue
    /// (side-chain) modification only; Any is not restricted: on a residue or at either terminus.
    /// </summary>
    [Flags]
    public enum ModificationTerminalSpecificity
    {
        None = 0,
        N = 1,
        C = 2,
        Both = N | C,
        Any = Both | 4,
        // The annotator names the two termini this way too.
        NTerminal = N,
        CTerminal = C
    }
}
