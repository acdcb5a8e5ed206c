/*
 * Stored record that places a chemical proteoform inside one protein isoform. It holds the start
 * and end positions, a record number, an endogenous-cleavage flag, a description and the sequence
 * features applied there.
 */
using System.Collections.Generic;

namespace TopDown.Database.ProteoformMapping
{
    public class BiologicalProteoformNh
    {
        #region Public Properties

        public int Id { get; set; }
        public ProteinIsoformNh Isoform { get; set; }
        public ChemicalProteoformNh Proteoform { get; set; }
        public int ProteoformRecordNum { get; set; }
        public bool IsEndogenousCleavage { get; set; }
        public string Description { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        
        /// <summary>
        /// The mapping fills this from AppliedSequenceFeature rows whose BiologicalProteoformId
        /// matches this record.
        /// </summary>
        public ICollection<BiologicalProteoformFeatureNh> AppliedSequenceFeatures { get; set; }
        #endregion Public Properties
    }
}
