/*
 * Describes the ion types used for fragments. IonPair holds a name and derives an N-terminal and a
 * C-terminal IonType from it. IonType holds a name, a short name, a terminus and a mass shift.
 * Only the pair's name is serialized, as element text, and on reading, the Name setter rebuilds
 * both terminals.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace libPUF
{
    // IonTerms
    public class IonPair : PufData
    {
        #region Constructors
        public IonPair() { }
        public IonPair(string name) { this.Name = name; }
        /// <summary>
        /// The chained constructor sets the terminals from the name, and they are then replaced
        /// with copies of the source's. Both source terminals must be non-null, because IonType's
        /// copy constructor reads their members.
        /// </summary>
        public IonPair(IonPair ip)
            : this(ip.Name)
        {
            this.NTerminal = new IonType(ip.NTerminal);
            this.CTerminal = new IonType(ip.CTerminal);
        }
        #endregion

        #region Fields
        private string _name;
        [XmlText]
        public string Name { get { return _name; } set { _name = value; this.setShiftValues(); } }
        private IonType _n_terminal;
        [XmlIgnore]
        public IonType NTerminal { get { return this._n_terminal; } set { this._n_terminal = value; } }
        private IonType _c_terminal;
        [XmlIgnore]
        public IonType CTerminal { get { return this._c_terminal; } set { this._c_terminal = value; } }
        #endregion

        /// <summary>
        /// Only BY and CZ are recognised; any other name, null included, leaves the terminals as
        /// they were. For example, CZ gives C on the N-terminal side and Zdot on the C-terminal
        /// side.
        /// </summary>
        private void setShiftValues()
        {
            if (this._name == "BY")
            {
                this._n_terminal = IonType.getIonType("B");
                this._c_terminal = IonType.getIonType("Y");
            }
            else if (this._name == "CZ")
            {
                this._n_terminal = IonType.getIonType("C");
                this._c_terminal = IonType.getIonType("Zdot");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._n_terminal != null)
                    this._n_terminal.Dispose();
                if (this._c_terminal != null)
                    this._c_terminal.Dispose();
            }

            this._n_terminal = null;
            this._c_terminal = null;

            base.Dispose(disposing);
        }
    }

    public class IonType : PufData
    {
        #region Constructors
        public IonType() { }
        public IonType(string name, string short_name, Terminus terminus, double shift)
        {
            this.Name = name;
            this._short_name = short_name;
            this._terminus = terminus;
            this._shift = shift;
        }
        public IonType(IonType it) : this(it.Name, it.ShortName, it.Terminus, it.Shift) { }
        #endregion

        #region Fields
        private string _name;
        public string Name { get { return this._name; } set { this._name = value; } }
        private string _short_name;
        public string ShortName { get { return this._short_name; } set { this._short_name = value; } }
        private Terminus _terminus;
        public Terminus Terminus { get { return this._terminus; } set { this._terminus = value; } }
        private double _shift;
        public double Shift { get { return this._shift; } set { this._shift = value; } }
        #endregion

        #region Static methods
        /// <summary>
        /// Returns a new instance on every call, so callers may change or dispose it freely. An
        /// unknown name yields an IonType with every field at its default.
        /// </summary>
        public static IonType getIonType(string name)
        {
            if (name == "B")
                return new IonType("B", "B", Terminus.N, 0.0);
            else if (name == "Y")
                return new IonType("Y", "Y", Terminus.C, 18.012500);
            else if (name == "C")
                return new IonType("C", "C", Terminus.N, 17.026300);
            else if (name == "Zdot")
                return new IonType("Zdot", "Z", Terminus.C, 1.99180);
            else
                return new IonType();
        }
        #endregion
    }
}
