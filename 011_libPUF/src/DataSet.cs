/*
 * Represents a whole PUF document: an owner, a type, a version and a list of experiments, read
 * from and written to a data_set XML element. OpenPuf and SavePuf run the XmlSerializer over a
 * PositionStream. While they run, a 50 ms timer copies the stream's byte count into one shared
 * PufProgressEventArgs and raises the load or save progress event. Reading builds a separate
 * DataSet through ReadXml, which OpenPuf version-checks and then copies into this instance.
 * WriteXml and ReadXml exchange each experiment as an ms-ms_experiment element, so those two names
 * must stay matched.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;

namespace libPUF
{
    public class DataSet : PufData, IXmlSerializable
    {
        // temporarily using private fields as these will not be written to disk
        private System.Timers.Timer openTimer = new System.Timers.Timer();
        private System.Timers.Timer saveTimer = new System.Timers.Timer();
        /// <summary>
        /// One instance is reused for every progress event, so a handler that keeps it will see
        /// Total and Progress change on later ticks.
        /// </summary>
        private PufProgressEventArgs pufArgs = new PufProgressEventArgs();
        #region Events
        public event PufLoadProgressHandler PufLoadProgress;
        public delegate void PufLoadProgressHandler(object sender, PufProgressEventArgs e);

        public event PufSaveProgressHandler PufSaveProgress;
        public delegate void PufSaveProgressHandler(object sender, PufProgressEventArgs e);
        #endregion

        /// <summary>
        /// Both streams are held in fields so the timer handlers can read their current position;
        /// the last stream stays referenced until Dispose.
        /// </summary>
        private PositionStream readStream;
        private PositionStream writeStream;

        #region Fields
        private string _owner;
        private string _type;
        private ExperimentList _exps;
        #endregion

        #region Constructors
        public DataSet()
            : this(String.Empty, String.Empty)
        {
        }
        /// <summary>
        /// The version is the major and minor numbers joined by a dot.
        /// </summary>
        public DataSet(string owner, string type)
            : this(owner, type, PufData.VERSION_MAJOR + "." + PufData.VERSION_MINOR)
        {
        }
        public DataSet(string owner, string type, string version)
        {
            this._owner = owner;
            this._type = type;
            // A null or empty version becomes "1", the same rule the Version setter applies.
            if (version == null || version.Equals(""))
            {
                this._version = "1";
            }
            else
            {
                this._version = version;
            }
            this._exps = new ExperimentList();
            // hook up progress timer's events
            this.openTimer.Elapsed += new System.Timers.ElapsedEventHandler(openProgressHandler);
            this.openTimer.Interval = 50;
            this.saveTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.saveProgressHandler);
            this.saveTimer.Interval = 50;
        }

        /// <summary>
        /// Copies owner, type and version, and deep-copies the experiments through ExperimentList's
        /// copy constructor. No Elapsed handlers are attached here, so opening or saving through a
        /// copy raises no progress events.
        /// </summary>
        public DataSet(DataSet ds)
        {
            if (ds == null)
                throw new ArgumentNullException("ds");

            this._owner = ds.Owner;
            this._type = ds.Type;
            this._version = ds.Version;
            this._exps = new ExperimentList(ds.Experiments);
        }
        #endregion

        public string Owner { get { return this._owner; } set { this._owner = value; } }
        public string Type { get { return this._type; } set { this._type = value; } }
        public string Version { get { return this._version; } set { if (value == null || value.Equals("")) this._version = "1"; else this._version = value; } }

        /// <summary>
        /// Experiments holds the Experiment objects that are contained in this dataset.
        /// </summary>
        public ExperimentList Experiments { get { return this._exps; } }

        /// <summary>
        /// ExperimentList.Add can change the experiment's ID to the first free value at or above
        /// it. For example, with IDs 1 and 2 present, an experiment with ID 1 is stored as 3. The
        /// list also subscribes to IDChanged, so later ID changes re-key it.
        /// </summary>
        public void AddExperiment(Experiment experiment)
        {
            if (experiment == null)
                throw new ArgumentNullException("experiment");

            this._exps.Add(experiment);
        }

        public void RemoveExperiment(Experiment experiment)
        {
            if (experiment == null)
                throw new ArgumentNullException("experiment");

            // Removal goes by ID, so whichever experiment currently holds that ID in the list is
            // removed.
            this._exps.Remove(experiment.ID);
        }

        #region File IO
        /// <summary>
        /// The file is read into a new DataSet, which is copied into this one only after the
        /// version check passes. If reading or the check throws, this instance keeps its previous
        /// content.
        /// </summary>
        public void OpenPuf(string path)
        {
            DataSet ds = null;

            // use the progress reporting stream and keep track of those here
            this.readStream = new PositionStream(path, FileMode.Open, FileAccess.Read);
            // Total is the file length in bytes. Progress later holds the bytes handed to the
            // reader, so Progress divided by Total gives the approximate fraction done.
            this.pufArgs.Total = readStream.Length;
            XmlTextReader reader = new XmlTextReader(new StreamReader(readStream));
            // A null XmlResolver keeps the reader from resolving external resources such as DTDs
            // or entities.
            reader.XmlResolver = null;

            try
            {
                this.openTimer.Start();
                // The serializer builds a DataSet with the parameterless constructor and fills it
                // through ReadXml.
                ds = (DataSet)XmlSerialization.getSerializer(typeof(DataSet), "data_set").Deserialize(reader);
            }
            catch (InvalidOperationException exce)
            {
                // Walks the inner exceptions until it reaches an XmlException or the innermost
                // one, then throws an InvalidPufException with that message. For example, an
                // InvalidOperationException wrapping an XmlException produces the XmlException's
                // message.
                Exception ex = exce;
                while (!(ex is XmlException) && ex.InnerException != null)
                    ex = ex.InnerException;
                // Propagate the ThreadAbortException, or else the background thread will not stop
                if (ex is System.Threading.ThreadAbortException)
                    throw ex;
                else
                    throw new InvalidPufException(ex.Message, ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                // The timer is stopped in finally, so no more load events fire after a failure.
                this.openTimer.Stop();
            }
            //evaluate version compatibility
            if (ds.CheckVersion() == -1)
                throw new OldPufException("Old Puf file (Version " + ds.Version + ") cannot be read.", null, ds.Version);

            // A CheckVersion result of -1 raises OldPufException carrying the file's version.
            // Otherwise the values are copied, and the experiment list is taken over by reference
            // rather than copied.
            this.Type = ds.Type;
            this.Version = ds.Version;
            this.Owner = ds.Owner;
            this._exps = ds.Experiments;
        }

        /// <summary>
        /// Runs on a timer thread. It samples the counting stream's Position, which PositionStream
        /// advances on each read, and raises PufLoadProgress with the shared arguments.
        /// </summary>
        private void openProgressHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.pufArgs.Progress = this.readStream.Position;
            if (this.PufLoadProgress != null)
                this.PufLoadProgress(this, this.pufArgs);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Errors are unwrapped and rethrown the same
        /// way as in OpenPuf.
        /// </summary>
        public void SavePuf(string path)
        {
            // use the progress reporting stream to save the file
            this.writeStream = new PositionStream(path, FileMode.Create, FileAccess.Write);
            this.pufArgs.Total = writeStream.Length;
            XmlTextWriter writer = new XmlTextWriter(new StreamWriter(writeStream));
            writer.Formatting = Formatting.Indented;

            try
            {
                this.saveTimer.Start();
                // Serialize writes the data_set element and calls WriteXml below for its content.
                XmlSerialization.getSerializer(typeof(DataSet), "data_set").Serialize(writer, this, XmlSerialization.Namespaces);
            }
            catch (InvalidOperationException exce)
            {
                Exception ex = exce;
                while (!(ex is XmlException) && ex.InnerException != null)
                    ex = ex.InnerException;
                // Propagate the ThreadAbortException, or else the background thread will not stop
                if (ex is System.Threading.ThreadAbortException)
                    throw ex;
                else
                    throw new InvalidPufException(ex.Message, ex);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                this.saveTimer.Stop();
            }
        }

        private void saveProgressHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.pufArgs.Progress = this.writeStream.Position;
            if (this.PufSaveProgress != null)
                this.PufSaveProgress(this, this.pufArgs);
        }

        /// <summary>
        /// The first element from GetFileType is compared with data_set, and the second is passed
        /// to PufData.CheckVersion. Any other first element returns 2 without a version check.
        /// </summary>
        public static int CheckPufFileVersion(string pufFile)
        {
            string[] type = PufData.GetFileType(pufFile);
            if (type[0].Equals("data_set"))
                return PufData.CheckVersion(type[1]);
            else
                return 2;
        }
        #endregion

        #region IXmlSerializable
        /// <summary>
        /// Writes only attributes and child elements; the data_set start and end tags come from the
        /// serializer's root name. One serializer is fetched and reused for every experiment.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("owner", this.Owner);
            writer.WriteAttributeString("type", this.Type);
            writer.WriteAttributeString("version", Version.ToString());

            // next is the list of Experiments
            if (this.Experiments != null)
            {
                // override the root element name of the experiments
                XmlRootAttribute xra = new XmlRootAttribute("ms-ms_experiment");
                XmlSerializer ser = XmlSerialization.getSerializer(typeof(Experiment), xra);
                foreach (Experiment exp in this.Experiments)
                {
                    ser.Serialize(writer, exp, XmlSerialization.Namespaces);
                }
            }
        }

        /// <summary>
        /// Returning null is the common IXmlSerializable pattern when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Attributes go straight into the fields, so a missing version attribute leaves null
        /// instead of the "1" the Version setter would give. Experiments are appended to the
        /// existing list, whose Add may renumber clashing IDs.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this._owner = reader.GetAttribute("owner");
            this._type = reader.GetAttribute("type");
            this._version = reader.GetAttribute("version");

            // if the Empty attrib is set, we have to stop
            if (reader.IsEmptyElement)
            {
                // An empty data_set element has no end tag, so one Read moves past it and the list
                // stays empty.
                reader.Read();
                return;
            }

            reader.ReadStartElement("data_set");

            // Each pass skips whitespace, reads one experiment or skips one other node, and skips
            // whitespace again. The loop ends on the data_set end tag, which ReadEndElement then
            // consumes.
            while (reader.Name != "data_set")
            {
                while (reader.NodeType == XmlNodeType.Whitespace)
                {
                    reader.Read();
                }
                if (reader.Name == "ms-ms_experiment")
                {
                    XmlSerializer ser = XmlSerialization.getSerializer(typeof(Experiment), new XmlRootAttribute("ms-ms_experiment"));
                    // Deserialize consumes the whole experiment element and leaves the reader on
                    // the node after it.
                    this.Experiments.Add((Experiment)ser.Deserialize(reader));
                }
                else if (reader.Name != "data_set")
                {
                    // Skip moves past an unknown element together with all of its children.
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
        /// When disposing, the owned experiments, the timers and any stream still referenced are
        /// disposed. The fields are nulled in both cases before the base class runs its own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._exps != null)
                    this._exps.Dispose();

                if (this.openTimer != null)
                    this.openTimer.Dispose();

                if (this.saveTimer != null)
                    this.saveTimer.Dispose();

                if (this.readStream != null)
                    this.readStream.Dispose();

                if (this.writeStream != null)
                    this.writeStream.Dispose();
            }

            this._exps = null;
            this.openTimer = null;
            this.saveTimer = null;
            this.pufArgs = null;
            this.readStream = null;
            this.writeStream = null;

            base.Dispose(disposing);
        }
    }

    #region Event Args
    //implement progress reporting
    public class PufProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are byte counts: Total is the stream length taken at the start, and Progress
        /// is the count kept by PositionStream.
        /// </summary>
        private long _total;
        public long Total { get { return this._total; } set { this._total = value; } }

        private long _progress;
        public long Progress { get { return this._progress; } set { this._progress = value; } }
    }
    #endregion
}
