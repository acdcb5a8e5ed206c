/*
 * Stores one Xtract charge-state fit as XML attributes: monoisotopic and averagine masses, the
 * charge, measured and calculated monoisotopic m/z, the most abundant peak's m/z and intensity,
 * overall, left and right deviation factors, a scaling factor and an int ItemState. The properties
 * are plain with no checks, so any consistency between them, such as calculated against measured
 * m/z, depends on the code that fills them.
 */
using System;
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    /// <summary>
    /// One charge-state entry in an Xtract group. IsostopicDistribution is a class, so it is
    /// written as an element.
    /// </summary>
    [Serializable]
    public class ItemResultDataXtract
    {
        [XmlAttribute] public double MonoisotopicMass { get; set; }

        [XmlAttribute] public double SumIntensity { get; set; }

        [XmlAttribute] public double AveragineMass { get; set; }

        [XmlAttribute] public int ChargeState { get; set; }

        [XmlAttribute] public double AvgMonoisotopicMass { get; set; }

        [XmlAttribute] public double MonoisotopicMeasuredMz { get; set; }

        [XmlAttribute] public double CalcMonoisotopicMeasuredMz { get; set; }

        [XmlAttribute] public double MostAbundantMz { get; set; }

        [XmlAttribute] public double MostAbundantIntensity { get; set; }

        [XmlAttribute] public double DeviationFactor { get; set; }

        [XmlAttribute] public double DeviationFactorL { get; set; }

        [XmlAttribute] public double DeviationFactorR { get; set; }

        [XmlElement] public Spectrum IsostopicDistribution { get; set; }

        [XmlAttribute] public int ItemState { get; set; }

        [XmlAttribute] public double ScalingFactor { get; set; }
    }
}
