/*
 * Holds the measured data for one experiment: a fragmentation method, an ion pair, and two
 * MassNodeLists of intact and fragment masses. The XmlSerializer writes it as an instrument_data
 * element, with each list wrapped in intact_list or fragment_list and one element per node. The
 * statistic properties read only the intact list and return -1 when it is null, while the counts
 * return 0. Experiment forwards its statistics and its add and remove calls here.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace libPUF
{
    [XmlRoot("instrument_data")]
    public class InstrumentData : PufData
    {
        #region Constructors
        public InstrumentData()
        {
            // The default IonPair has no name, so both of its terminal types start out null.
            this._ion_pair = new IonPair();
            this._intacts = new MassNodeList();
            this._frags = new MassNodeList();
        }
        /// <summary>
        /// The chained constructor first builds empty parts, which are then replaced by copies of
        /// the source's ion pair and lists. Copying the ion pair needs both of the source's
        /// terminal types to be set.
        /// </summary>
        public InstrumentData(InstrumentData id)
            : this()
        {
            this.FragmentationMethod = id.FragmentationMethod;
            this.IonPair = new IonPair(id.IonPair);
            this.Intacts = new MassNodeList(id.Intacts);
            this.Fragments = new MassNodeList(id.Fragments);
        }
        #endregion

        #region Fields
        private FragmentationMethod _frag_method;
        [XmlElement("fragmentation_method")]
        public FragmentationMethod FragmentationMethod
        {
            get { return _frag_method; }
            set { _frag_method = value; }
        }

        private IonPair _ion_pair;
        [XmlElement("ion_type")]
        public IonPair IonPair
        {
            get { return this._ion_pair; }
            set { this._ion_pair = value; }
        }

        private MassNodeList _intacts;
        /// <summary>
        /// XmlArray wraps the list in an intact_list element, and XmlArrayItem names each MassNode
        /// element intact.
        /// </summary>
        [XmlArray("intact_list")]
        [XmlArrayItem("intact", typeof(MassNode))]
        public MassNodeList Intacts
        {
            get { return _intacts; }
            set { _intacts = value; }
        }

        private MassNodeList _frags;
        [XmlArray("fragment_list")]
        [XmlArrayItem("fragment", typeof(MassNode))]
        public MassNodeList Fragments
        {
            get { return _frags; }
            set { _frags = value; }
        }
        #endregion

        public void UpdateIntactStatistics()
        {
            // Forwards to MassNodeList.UpdateStatistics and does nothing when there is no intact
            // list.
            if (this._intacts != null)
                this._intacts.UpdateStatistics();
        }
        public double LargestIntactMono { get { if (this._intacts != null) return this._intacts.LargestIntactMono; else return -1; } }
        public double LargestIntactAvg { get { if (this._intacts != null) return this._intacts.LargestIntactAvg; else return -1; } }
        public double FirstIntactMono { get { if (this._intacts != null) return this._intacts.FirstIntactMono; else return -1; } }
        public double FirstIntactAvg { get { if (this._intacts != null) return this._intacts.FirstIntactAvg; else return -1; } }
        /// <summary>
        /// The m/z statistics also come from the intact list; fragments never contribute.
        /// </summary>
        public double LargestmzMono { get { if (this._intacts != null) return this._intacts.LargestMZMono; else return -1; } }
        public double LargestmzAvg { get { if (this._intacts != null) return this._intacts.LargestMZAvg; else return -1; } }
        public double FirstmzMono { get { if (this._intacts != null) return this._intacts.FirstMZMono; else return -1; } }
        public double FirstmzAvg { get { if (this._intacts != null) return this._intacts.FirstMZAvg; else return -1; } }
        public double LargestIntensity { get { if (this._intacts != null) return this._intacts.LargestIntensity; else return -1; } }
        public double FirstIntensity { get { if (this._intacts != null) return this._intacts.FirstIntensity; else return -1; } }

        /// <summary>
        /// A null list counts as 0 rather than throwing.
        /// </summary>
        public int NumIntacts { get { if (this._intacts == null) return 0; else return this._intacts.Count; } }
        public int NumFragments { get { if (this._frags == null) return 0; else return this._frags.Count; } }
        #region IXmlSerializable
        /// <summary>
        /// Deserialize Instrument Data uses a static method because this call uses a static method in the legacy code.
        /// It is possible to still use the legacy code and just implement an intstance method, but this way allows better
        /// compatibility with the XmlDeserialize methods supplied by C#.
        /// </summary>
        /// <param name="reader">The XML input stream to deserialize from</param>
        /// <returns>Instrument Data Object</returns>
        public static InstrumentData Deserialize(System.Xml.XmlReader reader)
        {
            // The reader must be positioned on an instrument_data element, and the serializer
            // consumes that whole element.
            return (InstrumentData)XmlSerialization.getSerializer(typeof(InstrumentData)).Deserialize(reader);
        }
        #endregion

        #region Methods to add data to the appropriate lists
        /// <summary>
        /// Nodes are stored by reference, so later changes to a node show up in this list.
        /// </summary>
        public void addIntact(MassNode intact) { this.Intacts.Add(intact); }
        public void addIntact(double mono_mz, double avg_mz, double mono_mass, double avg_mass, double intensity)
        {
            this.addIntact(new MassNode(mono_mz, avg_mz, mono_mass, avg_mass, intensity));
        }
        public void removeIntact(MassNode intact) { this.Intacts.Remove(intact); }

        public void addFragment(MassNode frag) { this.Fragments.Add(frag); }
        public void addFragment(double mono_mz, double avg_mz, double mono_mass, double avg_mass, double intensity)
        {
            this.addFragment(new MassNode(mono_mz, avg_mz, mono_mass, avg_mass, intensity));
        }
        public void removeFragment(MassNode frag) { this.Fragments.Remove(frag); }
        #endregion

        /// <summary>
        /// When disposing, the ion pair and both lists are disposed; the fields are nulled either
        /// way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._ion_pair != null)
                    this._ion_pair.Dispose();
                if (this._intacts != null)
                    this._intacts.Dispose();
                if (this._frags != null)
                    this._frags.Dispose();
            }

            this._ion_pair = null;
            this._intacts = null;
            this._frags = null;

            base.Dispose(disposing);
        }
    }
}
