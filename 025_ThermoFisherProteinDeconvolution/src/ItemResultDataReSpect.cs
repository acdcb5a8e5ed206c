/*
 * One charge-state match in a ReSpect result group: charge, m/z, intensity and m/z error for that
 * peak, plus average mass, summed intensity, number of charge states and ppm and Da deltas from
 * the average. Its root name Match is the same as GroupResultData's array item name.
 */
using System;
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Match")]
    public class ItemResultDataReSpect
    {
        [XmlAttribute] public double AverageMass { get; set; }
        [XmlAttribute] public double SumIntensity { get; set; }
        [XmlAttribute] public int NumberOfChargeStates { get; set; }
        [XmlAttribute] public double DeltaMass { get; set; }
        [XmlAttribute] public int Charge { get; set; }
        [XmlAttribute] public double Mz { get; set; }
        [XmlAttribute] public double Intensity { get; set; }
        [XmlAttribute] public double MzError { get; set; }
        [XmlAttribute] public double DeltaFromAveragePpm { get; set; }
        [XmlAttribute] public double DeltaFromAverageDa { get; set; }
    }
}
