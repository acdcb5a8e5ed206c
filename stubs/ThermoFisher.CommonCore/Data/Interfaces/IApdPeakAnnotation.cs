// Stand-in for the instrument vendor's CommonCore data SDK (peak annotations).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>What peak detection found out about one centroid: its isotope cluster and charge envelope.</summary>
    public interface IApdPeakAnnotation
    {
        bool IsClusterTop { get; }
        bool IsMonoisotopic { get; }
        /// <summary>Index into the charge envelopes of the scan; null when the peak is in none.</summary>
        int? ChargeEnvelopeIndex { get; }
    }
}
