using System.Collections.Generic;

namespace TopDown.Digestion
{
    /// <summary>
    /// An enzyme's cleavage rule: where it cuts and which neighbouring sequences stop it.
    /// </summary>
    public interface ICleavageRule
    {
        string Id { get; }

        string Title { get; }

        string Description { get; }

        ICollection<IEnzymeCut> EnzymeCuts { get; }

        /// <summary>
        /// Null when nothing inhibits the cut.
        /// </summary>
        ICollection<ICleavageInhibitor> CleavageInhibitors { get; }
    }
}
