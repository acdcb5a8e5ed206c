/*
 * Holds one deconvolved component: masses, intensities, deviations, score, abundances and
 * retention-time range as XML attributes, and its per-charge-state matches in ItemResultDataList.
 * T picks the match type and must be ItemResultDataReSpect or ItemResultDataXtract, which the
 * constructor checks.
 */
using System;
using System.Xml.Serialization;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    [XmlRoot("Mono")]
    public class GroupResultData<T>
    {
        /// <summary>
        /// ComponentID is written as "ID"; the int sort key ID is not written, so the two do not
        /// clash under the attribute name "ID".
        /// </summary>
        [XmlAttribute("ID")]
        public string ComponentID { get; set; }

        // For sorting
        [XmlIgnore] public int ID { get; set; }
        [XmlAttribute] public double MonoisotopicMass { get; set; }
        [XmlAttribute] public double Intensity { get; set; }
        [XmlAttribute] public double SumIntensity { get; set; }
        [XmlAttribute] public double AveragineMass { get; set; }
        [XmlAttribute("StDeviationMass")] public double StdDeviationMass { get; set; }
        [XmlAttribute] public double StdDeviationPpm { get; set; }
        [XmlAttribute] public double DeltaMonoisotopicMass { get; set; }
        [XmlAttribute] public double Score { get; set; }
        [XmlAttribute] public int NumberOfChargeStates { get; set; }
        [XmlAttribute] public double RelativeAbundance { get; set; }
        [XmlAttribute] public double FractionalAbundance { get; set; }
        [XmlAttribute] public double StartRT { get; set; }
        [XmlAttribute] public double StopRT { get; set; }
        /// <summary>
        /// Not written to XML, and nothing in this class keeps it equal to
        /// ItemResultDataList.Count.
        /// </summary>
        [XmlIgnore] public int ItemResultDataListSize { get; set; }

        /// <summary>
        /// Serialized as a "Charged" element with one "Match" child per entry; the constructor's
        /// type check means entries are ItemResultDataReSpect or ItemResultDataXtract.
        /// </summary>
        [XmlArray("Charged")]
        [XmlArrayItem("Match")]
        public CollectionChargeStates<T> ItemResultDataList { get; set; }

        #region ctors

        /// <summary>
        /// Rejects any T other than the two item types: for GroupResultData&lt;int&gt; the check
        /// fails and construction throws an Exception with the message "Type: System.Int32 not
        /// supported". XmlSerializer calls this parameterless constructor, so the check also runs
        /// when deserializing. On success the list starts empty.
        /// </summary>
        public GroupResultData()
        {
            ItemResultDataList = null;
            Type typeParameterType = typeof(T);
            if (!(typeParameterType == typeof (ItemResultDataReSpect) ||
                  typeParameterType == typeof(ItemResultDataXtract)))
            {
                throw Exception("Type: " + typeParameterType + " not supported");
            }
            ItemResultDataList = new CollectionChargeStates<T>();
        }

        /// <summary>
        /// Throws the exception itself instead of returning it, so the throw at the call site only
        /// passes on this exception.
        /// </summary>
        private Exception Exception(string p)
        {
            throw new Exception(p);
        }
        #endregion

        #region dtors

        /// <summary>
        /// Empties ItemResultDataList if it was assigned; the null test covers an instance whose
        /// constructor threw before the list was created, which is still finalized.
        /// </summary>
        ~GroupResultData()
        {
            if (ItemResultDataList != null)
            {
                ItemResultDataList.Clear();
            }
        }

        #endregion
    }
}
