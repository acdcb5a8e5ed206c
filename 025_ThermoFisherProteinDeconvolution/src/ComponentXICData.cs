/*
 * Groups one component's summed chromatogram trace with its apex retention time, start and stop
 * times, area and detected Peak, plus a list of per-charge-state traces built from
 * ChargeStateXICData.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.PeakDetect;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Component XICs")]
    public class ComponentXICData
    {
        public Signal[] XICTrace;
        public double RT;
        public double StartRT;
        public double StopRT;
        public double Area;
        public Peak Peak;
        
        public List<ChargeStateXICData> ChargeStateXICTraces;

        #region ctors

        public ComponentXICData() { }

        #endregion
    }
}
