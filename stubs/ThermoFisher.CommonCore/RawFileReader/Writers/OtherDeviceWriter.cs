// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader.Writers
{
    /// <summary>Writer of a UV, PDA, analog, MS analog or other device: adds the device to the file.</summary>
    internal class OtherDeviceWriter : DeviceWriterBase, IUvDeviceWriter, IPdaDeviceWriter, IAnalogDeviceWriter, IOtherDeviceWriter
    {
        public OtherDeviceWriter(string fileName, Device type) : base(fileName, type)
        {
        }
    }
}
