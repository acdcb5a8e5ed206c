using System.Collections.Generic;

namespace TopDown.IO.UniProt
{
    /// <summary>
    /// A named isoform of the alternative products comment. FeatureIds are the splice features
    /// ("VSP_...") that turn the displayed sequence into this one; the displayed isoform has none.
    /// </summary>
    public class UniProtIsoform
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Note { get; set; }

        public UniProtIsoformSequence Sequence { get; set; }

        public ICollection<string> FeatureIds { get; set; } = new List<string>();
    }
}
