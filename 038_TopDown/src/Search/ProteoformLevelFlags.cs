/*
 * Bit flags for proteoform identification levels; All sets every bit.
 */
using System;

namespace TopDown.Search
{
    
    [Flags]
    public enum ProteoformLevelFlags
    {
        None = 0,
        PTMsLocalized = 1,
        PTMsIdentified = 2,
        SequenceIdentified = 4,
        GeneIdentified = 8,
        All = -1
    }
}
