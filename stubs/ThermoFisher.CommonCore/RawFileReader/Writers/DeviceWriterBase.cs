// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Business;

namespace ThermoFisher.CommonCore.RawFileReader.Writers
{
    /// <summary>Joins the file's writing session and adds a device to it; disposing writes the file.</summary>
    internal abstract class DeviceWriterBase
    {
        protected RawFileSessions.Session Session;
        protected DeviceModel Dev;

        protected DeviceWriterBase(string fileName, Device type)
        {
            try
            {
                Session = RawFileSessions.Attach(fileName, null);
                Dev = new DeviceModel { Type = type };
                lock (Session)
                {
                    Session.Model.Devices.Add(Dev);
                }
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
        }

        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }

        protected void Fail(string message)
        {
            HasError = true;
            ErrorMessage = message;
        }

        protected bool Do(Action change)
        {
            if (Session == null) return false;
            try
            {
                lock (Session)
                {
                    change();
                }
                return true;
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return false;
            }
        }

        /// <summary>False when the device should not stay in the file (an MS device never prepared).</summary>
        protected virtual bool KeepDevice
        {
            get { return true; }
        }

        public void Dispose()
        {
            if (Session == null) return;
            if (!KeepDevice)
            {
                lock (Session)
                {
                    Session.Model.Devices.Remove(Dev);
                }
            }
            try
            {
                RawFileSessions.Save(Session);
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            RawFileSessions.Detach(Session);
            Session = null;
        }
    }
}
