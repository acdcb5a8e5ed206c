/*
 * Wraps an existing proteoform with a replacement sequence and modification collection. The N- and
 * C-terminal modifications are read from the wrapped proteoform on each access.
 */
using System.Collections.Generic;
using TopDown.Biochemistry;

namespace TopDown.Proteomics;

public class DecoyChemicalProteoform : IChemicalProteoform
{
    private IChemicalProteoform _original;

    public DecoyChemicalProteoform(IChemicalProteoform original, string decoySequence, ICollection<IIndexedModificationIdentifier> modifications)
    {
        _original = original;
        Sequence = decoySequence;
        // The collection reference is stored as passed, so later changes by the caller show
        // through.
        Modifications = modifications;
    }

    public string Sequence { get; }

    public IModificationIdentifier NTerminalModification => _original.NTerminalModification;

    public IModificationIdentifier CTerminalModification => _original.CTerminalModification;

    public ICollection<IIndexedModificationIdentifier> Modifications { get; }
}
