/*
 * Spectrum data as separate double lists for position (written as Mass), intensity, resolution,
 * noise and baseline, plus an IsCentroid flag; nothing here ties the list lengths together.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Deconvoluted Spectrum")]
    public class Spectrum
    {
        [XmlAttribute("Mass")]
        public List<double> Position { get; set; }
        [XmlAttribute]
        public List<double> Intensity { get; set; }
        [XmlAttribute]
        public List<double> Resolution { get; set; }
        [XmlAttribute]
        public List<double> Noise { get; set; }
        [XmlAttribute]
        public List<double> Baseline { get; set; }
        [XmlAttribute]
        public bool IsCentroid { get; set; }
    }
}
