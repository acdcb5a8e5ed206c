using System.Collections.Generic;
using TopDownProteomics.Biochemistry;

namespace TopDown.Interfaces
{
    /// <summary>
    /// Core information with the lookups a stored project or report adds: modifications by residue,
    /// equivalent modifications across modification sets, amino acids by symbol
    /// </summary>
    public interface IExtendedInformationProvider : ICoreInformationProvider
    {
        IEnumerable<Biochemistry.IModification> GetModificationsForAminoAcid(IResidue aminoAcid);

        Biochemistry.IModification GetEquivalentModification(string sourceModificationSetId, int sourceModificationId, string targetModificationSetId);

        IResidue GetAminoAcid(char symbol);
    }
}
