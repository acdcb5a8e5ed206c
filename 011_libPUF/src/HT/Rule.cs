/*
 * Holds one branching rule: a condition or a list of conditions, plus one action for success and
 * one for failure, each serialized as an XML child element. The copy constructor deep-copies each
 * part through that part type's own copy constructor. Dispose releases and nulls every part, and
 * equality and hashing combine all four parts.
 */
using System;
using System.Xml.Serialization;

namespace libPUF.HT
{
    public class Rule: PufData
    {
        #region Constructors
        /// <summary>
        /// The default rule has an empty condition list, no single condition, and fresh success and
        /// fail actions.
        /// </summary>
        public Rule()
        {
            _conditionList = new ConditionList();
            _condition = null;
            _success = new Action();
            _fail = new Action();
        }

        /// <summary>
        /// Only the single condition is set here; the condition list stays null.
        /// </summary>
        public Rule(Condition cond, Action suc, Action fail)
        {
            _condition = cond;
            _success = suc;
            _fail = fail;
        }

        /// <summary>
        /// Only the condition list is set here; the single condition stays null.
        /// </summary>
        public Rule(ConditionList condList, Action suc, Action fail)
        {
            _conditionList = condList;
            _success = suc;
            _fail = fail;
        }

        /// <summary>
        /// Starts from the default rule through this(), so a null source yields that default.
        /// Otherwise a null condition or condition list in the source stays null in the copy.
        /// </summary>
        public Rule(Rule rule) : this()
        {
            if (rule != null)
            {
                _condition = rule._condition == null ? null : new Condition(rule._condition);
                _conditionList = rule._conditionList == null ? null : new ConditionList(rule._conditionList);
                _success = new Action(rule._success);
                _fail = new Action(rule._fail);
            }
        }
        #endregion 

        #region Data & Properties
        private ConditionList _conditionList;
        private Condition _condition;
        private Action _success;
        private Action _fail;

        [XmlElement("condition_list", typeof(ConditionList))]
        public ConditionList ConditionList
        {
            set { _conditionList = value; }
            get { return _conditionList; }
        }

        [XmlElement("condition", typeof(Condition))]
        public Condition Condition
        {
            set { _condition = value; }
            get { return _condition; }
        }

        [XmlElement("success", typeof(Action))]
        public Action Success
        {
            set { _success = value; }
            get { return _success; }
        }

        [XmlElement("fail", typeof(Action))]
        public Action Fail
        {
            set { _fail = value; }
            get { return _fail; }
        }
        #endregion

        /// <summary>
        /// Parts are disposed only on an explicit Dispose, but they are nulled in both paths before
        /// the base class runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_conditionList != null) _conditionList.Dispose();
                if(_condition != null) _condition.Dispose();
                if(_success !=null) _success.Dispose();
                if(_fail != null) _fail.Dispose();
            }
            _conditionList = null;
            _condition = null;
            _success = null;
            _fail = null;

            base.Dispose(disposing);
        }

        #region ==, !=, Equals() & GetHashCode()
        public static bool operator ==(Rule r1, Rule r2)
        {
            if ((object)r1 == null && (object)r2 == null) return true;
            if ((object)r1 == null || (object)r2 == null) return false; 
            
            // Each part is compared with its own type's == operator, so whether this means the
            // same instance or equal content depends on those types.
            return (r1._conditionList == r2._conditionList
                && r1._condition == r2._condition
                && r1._success == r2._success
                && r1._fail == r2._fail);
        }

        public static bool operator !=(Rule r1, Rule r2)
        {
            return !(r1 == r2);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() !=this.GetType()) return false;
            return (this == (Rule)obj);
        }

        public override int GetHashCode()
        {
            // Parts are combined by XOR and null parts are skipped, so a rule whose parts are all
            // null hashes to 0.
            int hashCode = 0;
            if (_conditionList != null) hashCode = hashCode ^ _conditionList.GetHashCode();
            if (_condition != null) hashCode = hashCode ^ _condition.GetHashCode();
            if (_success != null) hashCode = hashCode ^ _success.GetHashCode();
            if (_fail != null) hashCode = hashCode ^ _fail.GetHashCode();
            return hashCode;
        }
        #endregion
    }
}
