/*
 * Pairs a display name with an internal name, both serialized as child elements.
 */
using System.Xml.Serialization;

namespace libPUF
{
    public class Warehouse : PufData
    {
        #region Constructors
        public Warehouse() { }
        /// <summary>
        /// Copies both names from the given warehouse.
        /// </summary>
        public Warehouse(Warehouse w)
        {
            this.InternalName = w.InternalName;
            this.Display = w.Display;
        }
        /// <summary>
        /// The first argument becomes Display and the second becomes InternalName.
        /// </summary>
        public Warehouse(string dbName, string internalName)
        {
            this.Display = dbName;
            this.InternalName = internalName;
        }
        #endregion

        #region Fields
        private string _internal_name;
        [XmlElement("internal_name")]
        public string InternalName
        {
            get { return this._internal_name; }
            set { this._internal_name = value; }
        }

        private string _display;
        [XmlElement("display")]
        public string Display
        {
            get { return this._display; }
            set { this._display = value; }
        }
        #endregion
    }
}
