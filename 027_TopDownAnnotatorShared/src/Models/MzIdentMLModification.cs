using System.Collections.Generic;

namespace TopDown.Annotator.Shared.Models
{
    /// <summary>
    /// One modification of an mzIdentML peptide (proteoform): its 1-based location in the
    /// proteoform sequence, mass delta and the cvParams naming it.
    /// </summary>
    public class MzIdentMLModification
    {
        public int IsoformSequenceIndex { get; set; }
        public double? MonoisotopicMassDelta { get; set; }
        public List<MzIdentMLCvParam> CvParams { get; set; } = new List<MzIdentMLCvParam>();
    }
}
