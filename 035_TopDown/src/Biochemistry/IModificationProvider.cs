/*
 * Declares a source that resolves a modification identifier to a modification, or lists all the
 * modifications it holds.
 */
using System.Collections.Generic;

namespace TopDown.Biochemistry
{
    public interface IModificationProvider
    {
        IModification GetModification(IModificationIdentifier modification);

        IEnumerable<IModification> GetModifications();
    }
}
