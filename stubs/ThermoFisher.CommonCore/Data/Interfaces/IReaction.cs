// Stand-in for the instrument vendor's CommonCore data SDK (scan events and filters).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.FilterEnums;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>One precursor reaction of an MSn stage.</summary>
    public interface IReaction
    {
        double PrecursorMass { get; }
        double CollisionEnergy { get; }
        double IsolationWidth { get; }
        ActivationType ActivationType { get; }
        /// <summary>True when this activation is applied to the same precursor as the reaction before it.</summary>
        bool MultipleActivation { get; }
    }
}
