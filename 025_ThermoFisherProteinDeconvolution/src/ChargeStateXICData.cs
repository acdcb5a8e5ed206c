/*
 * Holds one charge state's ion chromatogram as an array of Signal points, plus its retention time
 * and area; ComponentXICData keeps a list of these.
 */
using System;
using System.Xml.Serialization;
using ThermoFisher.CommonCore.PeakDetect;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Charge State XIC")]
    public class ChargeStateXICData
    {
        public Signal[] XICTrace;
        public double RT;
        public double Area;

        #region ctors

        public ChargeStateXICData() { }

        #endregion
    }
}
