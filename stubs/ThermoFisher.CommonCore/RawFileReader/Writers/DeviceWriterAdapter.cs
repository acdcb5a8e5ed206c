// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader.Writers
{
    /// <summary>Opens device writers on an existing raw file; each adds one device to the file.</summary>
    public static class DeviceWriterAdapter
    {
        public static IMassSpecDeviceWriter CreateMassSpecDeviceWriter(string fileName, SpectrumPacketType highestTypeUsed)
        {
            return new MassSpecDeviceWriter(fileName, highestTypeUsed);
        }

        public static IUvDeviceWriter CreateUvDeviceWriter(string fileName, Device device)
        {
            return new OtherDeviceWriter(fileName, device);
        }

        public static IAnalogDeviceWriter CreateAnalogDeviceWriter(string fileName, Device device)
        {
            return new OtherDeviceWriter(fileName, device);
        }

        public static IOtherDeviceWriter CreateOtherDeviceWriter(string fileName)
        {
            return new OtherDeviceWriter(fileName, Device.Other);
        }

        public static IPdaDeviceWriter CreatePdaDeviceWriter(string fileName)
        {
            return new OtherDeviceWriter(fileName, Device.Pda);
        }
    }
}
