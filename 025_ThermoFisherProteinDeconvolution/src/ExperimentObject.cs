/*
 * Experiment metadata written as XML attributes: method and file names, type, file size,
 * description, and creation and modification times held as strings; LastModfiedTime is written as
 * attribute LastModifiedTime.
 */
using System;
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    public class ExperimentObject
    {
        [XmlAttribute] public string MethodName { get; set; }

        [XmlAttribute] public string CreationTime { get; set; }

        [XmlAttribute("LastModifiedTime")] public string LastModfiedTime { get; set; }

        [XmlAttribute] public string ExperimentType { get; set; }

        [XmlAttribute] public string FileName { get; set; }

        [XmlAttribute] public long FileSize { get; set; }

        [XmlAttribute] public string Descriptions { get; set; }
    }
}
