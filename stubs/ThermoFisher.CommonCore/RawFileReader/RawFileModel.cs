// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>Everything one raw file of the stand-in's own format holds.</summary>
    internal class RawFileModel
    {
        public FileHeader Header = new FileHeader { FileType = FileType.RawFile };
        public SampleInformation Sample = new SampleInformation();
        public string[] UserLabels = { "Study", "Client", "Laboratory", "Company", "Phone" };
        public bool InAcquisition = true;
        public List<MethodEntry> Methods = new List<MethodEntry>();
        public List<DeviceModel> Devices = new List<DeviceModel>();
    }
}
