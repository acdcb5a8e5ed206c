/*
 * Spectrum subtype for deconvolved output, collected by CollectionDeconvolutedSpectra; adds no
 * members.
 */
using System;
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Deconvoluted Spectrum")]
    public class ItemDeconvolutedSpectrum : Spectrum
    {

    }
}
