using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Digestion
{
    /// <summary>
    /// One piece of a digested sequence: its residues, the features inside it and its 1-based
    /// first and last positions in the source sequence.
    /// </summary>
    public interface IPeptide
    {
        string Description { get; }
        string Sequence { get; }
        ICollection<IProteinFeature> Features { get; }
        int NTerminalCutPoint { get; }
        int CTerminalCutPoint { get; }
        bool ContainsNTerminus { get; }
        bool ContainsCTerminus { get; }
        int MissedCleavages { get; }
        bool ContainsEndogenousCleavage { get; }
        bool ContainsSequenceVariant { get; }
    }
}
