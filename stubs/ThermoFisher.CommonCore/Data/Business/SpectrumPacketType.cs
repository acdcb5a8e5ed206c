// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>Layout of a scan's data packet. Negative values are the old formats that need no preamble size.</summary>
    public enum SpectrumPacketType
    {
        InvalidPacket = -1,
        ProfileSpectrum = 0,
        LowResolutionSpectrum = 1,
        HighResolutionSpectrum = 2,
        ProfileSpectrumType2 = 3,
        ProfileSpectrumType3 = 4,
        FtCentroid = 5,
        FtProfile = 6,
    }
}
