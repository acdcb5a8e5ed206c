/*
 * Plain settable data for one proteoform: identifiers, sequence, ProForma text, record numbers,
 * modifications and start index.
 */
using System.Collections.Generic;

namespace TopDown.Annotator.Shared.Models
{
    public class MzIdentMLProteoform
    {
        public string Id { get; set; }
        public string Sequence { get; set; }
        public string ProForma { get; set; }
        public int BiologicalProteoformRecordNumber { get; set; }
        public int ChemicalProteoformRecordNumber { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add modifications without a null check.
        /// </summary>
        public List<MzIdentMLModification> Modifications { get; set; } = new List<MzIdentMLModification>();
        public int StartIndex { get; set; }

    }
}
