// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;

namespace TopDownProteomics.Chemistry
{
    /// <summary>A set of element counts; counts may be negative (a difference formula).</summary>
    public interface IChemicalFormula : IHasMass, IEquatable<IChemicalFormula>
    {
        IReadOnlyCollection<EntityCardinality<IElement>> GetElements();
    }
}
