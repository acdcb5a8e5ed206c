using System;

namespace TopDown.Biochemistry
{
    /// <summary>
    /// A modification identifier placed at a residue index of a sequence; ordered by index.
    /// </summary>
    public interface IIndexedModificationIdentifier : IModificationIdentifier, IComparable<IIndexedModificationIdentifier>, IComparable
    {
        int Index { get; }
    }
}
