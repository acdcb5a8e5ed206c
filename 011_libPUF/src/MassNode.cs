/*
 * Stores one peak: monoisotopic and average m/z, monoisotopic and average mass, and intensity. The
 * XmlSerializer writes the integer ID as an attribute and the other values as child elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace libPUF
{
    public class MassNode : PufData
    {
        #region Fields
        /// <summary>
        /// Neither value constructor sets the ID, so it stays 0 unless it is assigned or read from
        /// XML.
        /// </summary>
        private int _id;
        [XmlAttribute("id")]
        public int ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        private double _mono_mz;
        [XmlElement("mz_monoisotopic")]
        public double MonoisotopicMZ
        {
            get { return this._mono_mz; }
            set { this._mono_mz = value; }
        }

        private double _avg_mz;
        [XmlElement("mz_average")]
        public double AverageMZ
        {
            get { return this._avg_mz; }
            set { this._avg_mz = value; }
        }

        private double _mono_mass;
        [XmlElement("mass_monoisotopic")]
        public double MonoisotopicMass
        {
            get { return this._mono_mass; }
            set { this._mono_mass = value; }
        }

        private double _avg_mass;
        [XmlElement("mass_average")]
        public double AverageMass
        {
            get { return this._avg_mass; }
            set { this._avg_mass = value; }
        }

        private double _intens;
        [XmlElement("intensity")]
        public double Intensity
        {
            get { return this._intens; }
            set { this._intens = value; }
        }
        #endregion

        #region Constructors/Destructors
        public MassNode() { }
        /// <summary>
        /// Copies the five measured values only; the ID is left at its default of 0.
        /// </summary>
        public MassNode(MassNode mn) : this(mn.MonoisotopicMZ, mn.AverageMZ, mn.MonoisotopicMass, mn.AverageMass, mn.Intensity) { }
        /// <summary>
        /// Takes the values in the order m/z then mass, monoisotopic before average in each,
        /// followed by intensity.
        /// </summary>
        public MassNode(double mono_mz, double avg_mz, double mono_mass, double avg_mass, double intensity)
        {
            this.MonoisotopicMZ = mono_mz;
            this.AverageMZ = avg_mz;
            this.MonoisotopicMass = mono_mass;
            this.AverageMass = avg_mass;
            this.Intensity = intensity;
        }
        #endregion

        #region IXmlSerializable
        /// <summary>
        /// Method for getting a mass of a given type out of the MassNode
        /// </summary>
        /// <param name="mt">The mass type to return</param>
        /// <returns>The mass value of the indicated type</returns>
        public Double getMass(MassType mt)
        {
            // Any MassType other than monoisotopic returns the average mass.
            if (mt == MassType.monoisotopic) return this.MonoisotopicMass;
            else return this.AverageMass;
        }
        #endregion

        public System.Collections.IEnumerator GetEnumerator() { return ((System.Collections.IEnumerable)this).GetEnumerator(); }
    }
}
