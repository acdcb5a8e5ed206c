/*
 * Shared enums for terminal specificity (combinable as flags), mass type and terminus.
 */
using System;

namespace TopDown
{
    /// <summary>
    /// With Flags, N (1) and C (2) combine, so Both is 3.
    /// </summary>
    [Flags]
    public enum ModificationTerminalSpecificity
    {
        None = 0,
        N = 1,
        C = 2,
        Both = N | C
    }

    public enum MassType
    {
        Monoisotopic,
        Average
    }

    public enum Terminus
    {
        N,
        C
    }

}
