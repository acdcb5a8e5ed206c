#region

using System.Collections.Generic;

#endregion

namespace TopDown.IO.UniProt
{
    /// <summary>
    /// Looks up UniProt post-translational modifications by their ptmlist identifier.
    /// </summary>
    public interface IUniprotPTMProvider
    {
        UniprotPostTranslationalModification GetPTMByIdentifier(string identifier);

        IEnumerable<UniprotPostTranslationalModification> GetAllModifications();
    }
}
