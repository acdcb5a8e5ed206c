// Stand-in for the instrument vendor's CommonCore data SDK (peak annotations).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>A charge envelope: the peaks of one species over its charge states.</summary>
    public interface IChargeEnvelope
    {
        double MonoisotopicMass { get; }
    }
}
