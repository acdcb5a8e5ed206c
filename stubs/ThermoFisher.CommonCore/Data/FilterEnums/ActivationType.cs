// Stand-in for the instrument vendor's CommonCore data SDK (scan filter enums).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.FilterEnums
{
    /// <summary>How the precursor of an MSn stage was activated (code in the filter text after '@').</summary>
    public enum ActivationType
    {
        CollisionInducedDissociation = 0,
        MultiPhotonDissociation = 1,
        ElectronCaptureDissociation = 2,
        PQD = 3,
        ElectronTransferDissociation = 4,
        HigherEnergyCollisionalDissociation = 5,
        Any = 6,
        SAactivation = 7,
        ProtonTransferReaction = 8,
        NegativeElectronTransferDissociation = 9,
        NegativeProtonTransferReaction = 10,
        UltraVioletPhotoDissociation = 11,
    }
}
