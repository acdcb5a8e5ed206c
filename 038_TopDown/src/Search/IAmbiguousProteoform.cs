using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    /// <summary>
    /// A proteoform known by its sequence, formula and modifications, whose modification sites may
    /// be unknown.
    /// </summary>
    public interface IAmbiguousProteoform
    {
        ChemicalFormula ChemicalFormula { get; }

        string Sequence { get; }

        IReadOnlyCollection<IModificationIdentifier> Modifications { get; }

        /// <summary>
        /// True when no modification is carried.
        /// </summary>
        bool BaseProteoform { get; }

        IProteinEntrySummary Entry { get; }

        double GetMass(MassType massType);
    }
}
