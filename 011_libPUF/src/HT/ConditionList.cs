using System.Collections;
using System.Xml.Serialization;

namespace libPUF.HT
{
    /// <summary>
    /// The conditions of a rule, each written as a condition element.
    /// </summary>
    public class ConditionList : PufData
    {
        #region Constructors
        public ConditionList()
        {
            _conditions = new ArrayList();
        }

        /// <summary>
        /// Copies each condition; a null source gives an empty list.
        /// </summary>
        public ConditionList(ConditionList list) : this()
        {
            if (list != null && list._conditions != null)
                foreach (Condition c in list._conditions)
                    _conditions.Add(new Condition(c));
        }
        #endregion

        #region Data & Properties
        private ArrayList _conditions;

        [XmlElement("condition", typeof(Condition))]
        public ArrayList Conditions
        {
            set { _conditions = value; }
            get { return _conditions; }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && _conditions != null)
            {
                foreach (Condition c in _conditions)
                    c.Dispose();
                _conditions.Clear();
            }
            _conditions = null;

            base.Dispose(disposing);
        }
    }
}
