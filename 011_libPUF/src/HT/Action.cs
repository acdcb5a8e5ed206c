using System.Xml.Serialization;

namespace libPUF.HT
{
    /// <summary>
    /// What a rule does on success or fail. An action of type "run search" names the predefined
    /// search to run next in Destination.
    /// </summary>
    public class Action : PufData
    {
        #region Constructors
        public Action()
        {
        }

        /// <summary>
        /// A null source gives an empty action.
        /// </summary>
        public Action(Action action)
        {
            if (action != null)
            {
                _type = action._type;
                _destination = action._destination;
            }
        }
        #endregion

        #region Data & Properties
        private string _type;
        private string _destination;

        [XmlElement("type")]
        public string Type
        {
            set { _type = value; }
            get { return _type; }
        }

        [XmlElement("destination")]
        public string Destination
        {
            set { _destination = value; }
            get { return _destination; }
        }
        #endregion
    }
}
