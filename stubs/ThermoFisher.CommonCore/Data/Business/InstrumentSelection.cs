// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>The device a reader reads from: type and 1-based number among devices of that type.</summary>
    public class InstrumentSelection
    {
        public InstrumentSelection(int instrumentIndex, Device deviceType)
        {
            InstrumentIndex = instrumentIndex;
            DeviceType = deviceType;
        }

        public int InstrumentIndex { get; }
        public Device DeviceType { get; }
    }
}
