using System.Xml.Serialization;

namespace libPUF.HT
{
    /// <summary>
    /// One test of a rule: what is looked at (type) and the value it is held against.
    /// </summary>
    public class Condition : PufData
    {
        #region Constructors
        public Condition()
        {
        }

        /// <summary>
        /// A null source gives an empty condition.
        /// </summary>
        public Condition(Condition cond)
        {
            if (cond != null)
            {
                _type = cond._type;
                _value = cond._value;
            }
        }
        #endregion

        #region Data & Properties
        private string _type;
        private string _value;

        [XmlElement("type")]
        public string Type
        {
            set { _type = value; }
            get { return _type; }
        }

        [XmlElement("value")]
        public string Value
        {
            set { _value = value; }
            get { return _value; }
        }
        #endregion
    }
}
