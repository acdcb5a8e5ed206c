/*
 * Holds one device's scan range, device type and active flag as plain settable values. The default
 * constructor sets both scans to -1 and Active to false; both constructors start DeviceType at
 * Device.None until a caller assigns it.
 */
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.PSIFile
{
    public class InstrumentInfo
    {
        #region Constructors

        public InstrumentInfo()
        {
            DeviceType = Device.None;
            FirstScan = -1;
            LastScan = -1;
            Active = false;
        }


        public InstrumentInfo(int firstScan, int lastScan, bool active)
        {
            DeviceType = Device.None;
            FirstScan = firstScan;
            LastScan = lastScan;
            Active = active;
        }

        #endregion

        #region Public

        public bool Active { get; set; }

        public int FirstScan { get; set; }

        public Device DeviceType { get; set; }

        public int LastScan { get; set; }

        #endregion
    }
}
