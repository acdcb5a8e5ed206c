/*
 * Models one experiment in a data set: import attributes, a comment, a marked flag, one
 * InstrumentData and a list of searches. It reads and writes itself through IXmlSerializable.
 * Before each search is read, it sets the process-wide HitTypeSingleton.HitType from the analysis
 * element's type attribute. Statistic properties forward to InstrumentData and give -1 when it is
 * null, and the add and remove helpers forward to it as well. The ID setter raises IDChanged
 * before storing, which lets ExperimentList re-key its sorted table.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace libPUF
{
    public class Experiment : PufData, IXmlSerializable
    {
        #region Constructors
        /// <summary>
        /// Starts with ID 1; ExperimentList.Add moves it up to the first free ID when 1 is already
        /// taken.
        /// </summary>
        public Experiment()
            : this(1, String.Empty)
        {
        }
        public Experiment(string source)
            : this(1, source)
        {
        }
        public Experiment(int id, string source)
        {
            this._id = id;
            this._source = source;
            this._searches = new SearchList();
            this._instr_data = new InstrumentData();
        }
        /// <summary>
        /// Instrument data and searches are deep-copied. IDChanged subscribers are not carried
        /// over, so the copy belongs to no list until it is added to one.
        /// </summary>
        public Experiment(Experiment exp)
        {
            this._id = exp.ID;
            this._source = exp.Source;
            this._repositoryImport = exp.Repository_Import;
            this._projIdImport = exp.ProjId_Import;
            this._fileIdImport = exp.FileId_Import;
            this._comment = exp.Comment;
            this._instr_data = new InstrumentData(exp.InstrumentData);
            this._searches = new SearchList(exp.Searches);
        }
        #endregion

        #region Fields
        // Attributes
        private bool _marked;

        private int _id;
        [XmlAttribute("id")]
        public int ID
        {
            get { return _id; }
            set
            {
                // Listeners run with the old and new ID before the value changes. If
                // ExperimentList throws because newID is already in use, the exception propagates
                // and _id keeps its old value.
                if (this.IDChanged != null)
                    this.IDChanged(this, this._id, value);
                this._id = value;
            }
        }

        private string _source;
        [XmlAttribute("source")]
        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        private string _repositoryImport;
        [XmlAttribute("repository")]
        public string Repository_Import
        {
            get { return _repositoryImport; }
            set { _repositoryImport = value; }
        }

        private long _fileIdImport;
        [XmlAttribute("file_id")]
        public long FileId_Import
        {
            get { return _fileIdImport; }
            set { _fileIdImport = value; }
        }

        private long _projIdImport;
        [XmlAttribute("proj_id")]
        public long ProjId_Import
        {
            get { return _projIdImport; }
            set { _projIdImport = value; }
        }

        // Elements
        private string _comment;
        [XmlElement("comment")]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        /// <summary>
        /// Determines whether the experiment is "Marked" or not
        /// </summary>
        [XmlElement("marked")]
        public bool Marked
        {
            get { return _marked; }
            set { _marked = value; }
        }

        private InstrumentData _instr_data;
        [XmlElement("instrument_data", typeof(InstrumentData))]
        public InstrumentData InstrumentData
        {
            get { return _instr_data; }
            set { _instr_data = value; }
        }

        private SearchList _searches;
        [XmlElement("analysis", typeof(Search))]
        public SearchList Searches
        {
            get { return _searches; }
            set { _searches = value; }
        }

        #endregion

        public void UpdateStatistics()
        {
            if (this._instr_data != null)
                this._instr_data.UpdateIntactStatistics();
        }
        /// <summary>
        /// A value of -1 means there is no instrument data; otherwise the value comes from
        /// InstrumentData, which reads it from the intact list.
        /// </summary>
        public double LargestIntactMono { get { if (this._instr_data != null) return this._instr_data.LargestIntactMono; else return -1; } }
        public double LargestIntactAvg { get { if (this._instr_data != null) return this._instr_data.LargestIntactAvg; else return -1; } }
        public double FirstIntactMono { get { if (this._instr_data != null) return this._instr_data.FirstIntactMono; else return -1; } }
        public double FirstIntactAvg { get { if (this._instr_data != null) return this._instr_data.FirstIntactAvg; else return -1; } }
        public double LargestmzMono { get { if (this._instr_data != null) return this._instr_data.LargestmzMono; else return -1; } }
        public double LargestmzAvg { get { if (this._instr_data != null) return this._instr_data.LargestmzAvg; else return -1; } }
        public double FirstmzMono { get { if (this._instr_data != null) return this._instr_data.FirstmzMono; else return -1; } }
        public double FirstmzAvg { get { if (this._instr_data != null) return this._instr_data.FirstmzAvg; else return -1; } }

        /// <summary>
        /// Delegate for telling listeners that the id of this Experiment changed.
        /// </summary>
        public delegate void IDChangeHandler(Experiment sender, int oldID, int newID);
        public event IDChangeHandler IDChanged;

        #region Convenience Property Accessors

        [XmlIgnore]
        public MassNodeList Intacts
        {
            get
            {
                // When InstrumentData is null, each call returns a new empty list, so nodes added
                // to that list are not kept anywhere.
                if (this.InstrumentData != null)
                    return this.InstrumentData.Intacts;

                return new MassNodeList();
            }
        }

        [XmlIgnore]
        public MassNodeList Fragments
        {
            get
            {
                if (this.InstrumentData != null)
                    return this.InstrumentData.Fragments;

                return new MassNodeList();
            }
        }

        #endregion
        #region IXmlSerializable
        /// <summary>
        /// The start and end tags come from the caller's serializer root, which is ms-ms_experiment
        /// in DataSet. The comment element is always written, and it is left empty when Comment is
        /// empty.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // first the attributes
            writer.WriteAttributeString("id", this.ID.ToString());
            writer.WriteAttributeString("source", this.Source);
            // then the elements
            // the comment
            writer.WriteStartElement("comment");
            if (this.Comment != String.Empty)
                writer.WriteString(this.Comment);
            writer.WriteEndElement();

            // and instrument data
            XmlSerializer T_ser = XmlSerialization.getSerializer(typeof(InstrumentData));
            // InstrumentData's own XmlRoot supplies the instrument_data element name that ReadXml
            // matches.
            T_ser.Serialize(writer, this.InstrumentData, XmlSerialization.Namespaces);

            // next is the list of analysis
            // override the root element name of the searches
            XmlRootAttribute xra = new XmlRootAttribute("analysis");
            foreach (Search search in this.Searches)
            {
                // The runtime type is used so each Search subclass is written with its own
                // members, always under the analysis element name.
                Type tSearch = search.GetType();
                XmlSerializer ser = XmlSerialization.getSerializer(tSearch, xra);
                ser.Serialize(writer, search, XmlSerialization.Namespaces);
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // _id is set directly, so no IDChanged event fires while reading. Convert.ToInt32
            // turns a missing attribute (null) into 0.
            this._id = System.Convert.ToInt32(reader.GetAttribute("id"));
            this.Source = reader.GetAttribute("source");

            reader.ReadStartElement("ms-ms_experiment");

            // Each pass skips whitespace, handles one child element and skips whitespace again,
            // until the experiment's end tag is reached and consumed.
            while (reader.Name != "ms-ms_experiment")
            {
                while (reader.NodeType == XmlNodeType.Whitespace)
                {
                    reader.Read();
                }
                if (reader.Name == "comment")
                {
                    // IsEmptyElement must be read before ReadStartElement moves the reader off the
                    // element.
                    bool emptyComment = reader.IsEmptyElement;
                    reader.ReadStartElement("comment");
                    // Text and the end tag are consumed unless the comment element is empty.
                    if (!emptyComment)
                    {
                        this.Comment = reader.ReadString();
                        reader.ReadEndElement();
                    }
                }
                else if (reader.Name == "instrument_data")
                {
                    // Replaces the InstrumentData the constructor created with the one read from
                    // the file.
                    this._instr_data = InstrumentData.Deserialize(reader);
                }
                else if (reader.Name == "analysis")
                {
                    // type is attribute of analysis elem
                    String stype = reader.GetAttribute("type");
                    // The static HitType is set before the search is deserialized, so anything
                    // that reads it during that call sees this analysis's hit class: sequence_tag
                    // gives SequenceTagHit and any other value gives StandardHit. It keeps the
                    // last value after reading ends.
                    HitTypeSingleton.HitType = HitTypeSingleton.getHitType(stype);
                    XmlRootAttribute xra = new XmlRootAttribute("analysis");
                    // Search.getSearchType maps the same type string to the class to deserialize,
                    // and the serializer consumes the whole analysis element.
                    Search search = (Search)XmlSerialization.getSerializer(Search.getSearchType(stype), xra).Deserialize(reader);
                    this.Searches.Add(search);
                }
                else if (reader.Name != "ms-ms_experiment")
                {
                    reader.Skip();
                }
                while (reader.NodeType == XmlNodeType.Whitespace)
                {
                    reader.Read();
                }
            }
            reader.ReadEndElement();
        }
        #endregion

        /// <summary>
        /// Only Repository_Import is tested; the file and project IDs do not affect the result.
        /// </summary>
        public bool hasCheckInAttributes()
        {
            if (this.Repository_Import != null)
                return true;

            return false;
        }

        /// <summary>
        /// Each node is added as is, not copied, so it is shared with the source list.
        /// </summary>
        public void addIntact(MassNodeList mnl)
        {
            foreach (MassNode mn in mnl)
            {
                this.addIntact(mn);
            }
        }

        public void addIntact(MassNode mn)
        {
            // Depends on InstrumentData being non-null; the constructors set it, but the setter,
            // ReadXml and Dispose can replace or clear it.
            this.InstrumentData.addIntact(mn);
        }
        public void addIntact(double mono_mz, double avg_mz, double mono_mass, double avg_mass, double intensity)
        {
            this.addIntact(new MassNode(mono_mz, avg_mz, mono_mass, avg_mass, intensity));
        }
        public void removeIntact(MassNode mn)
        {
            this.InstrumentData.removeIntact(mn);
        }
        public void addFragment(MassNodeList mnl)
        {
            foreach (MassNode mn in mnl)
            {
                this.addFragment(mn);
            }
        }
        public void addFragment(MassNode mn)
        {
            this.InstrumentData.addFragment(mn);
        }
        public void addFragment(double mono_mz, double avg_mz, double mono_mass, double avg_mass, double intensity)
        {
            this.addFragment(new MassNode(mono_mz, avg_mz, mono_mass, avg_mass, intensity));
        }
        public void removeFragment(MassNode mn)
        {
            this.InstrumentData.removeFragment(mn);
        }

        /// <summary>
        /// When disposing, the instrument data and searches are disposed; both fields are nulled
        /// either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._instr_data != null)
                    this._instr_data.Dispose();
                if (this._searches != null)
                    this._searches.Dispose();
            }

            this._instr_data = null;
            this._searches = null;

            base.Dispose(disposing);
        }
    }
}
