using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace TopDown.IO;

[Serializable]
[GeneratedCode("xsd", "4.6.57.0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://psi.hupo.org/ms/mzml")]
public class ParamGroupType
{
    [XmlElement("referenceableParamGroupRef")]
    public ReferenceableParamGroupRefType[] referenceableParamGroupRef { get; set; }

    [XmlElement("cvParam")]
    public CVParamType[] cvParam { get; set; }

    [XmlElement("userParam")]
    public UserParamType[] userParam { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.6.57.0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://psi.hupo.org/ms/mzml")]
public class ReferenceableParamGroupRefType
{
    [XmlAttribute(DataType = "IDREF")]
    public string @ref { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.6.57.0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://psi.hupo.org/ms/mzml")]
public class CVParamType
{
    [XmlAttribute(DataType = "IDREF")]
    public string cvRef { get; set; }

    [XmlAttribute]
    public string accession { get; set; }

    [XmlAttribute]
    public string value { get; set; }

    [XmlAttribute]
    public string name { get; set; }

    [XmlAttribute]
    public string unitAccession { get; set; }

    [XmlAttribute]
    public string unitName { get; set; }

    [XmlAttribute(DataType = "IDREF")]
    public string unitCvRef { get; set; }
}

[Serializable]
[GeneratedCode("xsd", "4.6.57.0")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "http://psi.hupo.org/ms/mzml")]
public class UserParamType
{
    [XmlAttribute]
    public string name { get; set; }

    [XmlAttribute]
    public string type { get; set; }

    [XmlAttribute]
    public string value { get; set; }

    [XmlAttribute]
    public string unitAccession { get; set; }

    [XmlAttribute]
    public string unitName { get; set; }

    [XmlAttribute(DataType = "IDREF")]
    public string unitCvRef { get; set; }
}
