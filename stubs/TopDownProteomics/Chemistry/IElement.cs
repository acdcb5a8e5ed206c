// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;

namespace TopDownProteomics.Chemistry
{
    /// <summary>A chemical element with its isotopes; masses come from the isotopes.</summary>
    public interface IElement : IHasMass, IEquatable<IElement>, IComparable<IElement>, IComparable
    {
        int AtomicNumber { get; }
        string Symbol { get; }
        string Name { get; }
        IReadOnlyCollection<IIsotope> Isotopes { get; }
    }
}
