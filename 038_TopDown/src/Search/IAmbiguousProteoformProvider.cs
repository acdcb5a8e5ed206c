/*
 * Hands out ambiguous proteoforms as an enumerable for callers to read.
 */
using System.Collections.Generic;

namespace TopDown.Search
{
    public interface IAmbiguousProteoformProvider
    {
        IEnumerable<IAmbiguousProteoform> GetProteoforms();
    }
}
