using System.Collections.Generic;

namespace TopDown.Interfaces
{
    /// <summary>
    /// The amino acid residues a search may use, looked up by their one-letter symbol.
    /// </summary>
    public interface IAminoAcidProvider
    {
        IResidue GetAminoAcid(char symbol);
        IEnumerable<IResidue> GetAminoAcids();
    }
}
