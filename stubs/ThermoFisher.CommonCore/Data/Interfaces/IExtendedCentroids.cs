// Stand-in for the instrument vendor's CommonCore data SDK (peak annotations).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Interfaces
{
    /// <summary>A centroid stream with one annotation per peak and the scan's charge envelopes.</summary>
    public interface IExtendedCentroids : ICentroidStreamAccess
    {
        IApdPeakAnnotation[] Annotations { get; }
        IChargeEnvelope[] ChargeEnvelopes { get; }
    }
}
