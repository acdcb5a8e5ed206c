/*
 * Holds an isoform's accession, sequence, description and feature list; nothing here sets
 * defaults, so Features starts null.
 */
using System.Collections.Generic;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared.Models
{
    public class MzIdentMLIsoform
    {
        public string AccessionNumber { get; set; }
        public string Sequence { get; set; }    
        public string Description { get; set; }
        public List<IProteinFeature> Features { get; set; }
    }
}
