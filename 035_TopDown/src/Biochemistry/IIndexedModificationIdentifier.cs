using System;

namespace TopDown.Biochemistry
{
    /// <summary>
    /// A modification identifier placed at a residue index of a sequence, with the prior weight of
    /// finding it there. Ordered by index.
    /// </summary>
    public interface IIndexedModificationIdentifier : IModificationIdentifier, IComparable<IIndexedModificationIdentifier>
    {
        int Index { get; }

        double PriorWeight { get; }
    }
}
