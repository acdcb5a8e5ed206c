/*
 * Base object carrying an ErrorMessage that starts as "No Error" and is excluded from XML
 * serialization.
 */
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    public class ObjectBase
    {
        [XmlIgnore]
        public string ErrorMessage { get; set; }

        #region ctors

        public ObjectBase()
        {
            ErrorMessage = "No Error";
        }

        #endregion
    }
}
