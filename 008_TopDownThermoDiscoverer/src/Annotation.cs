/*
 * Plain data holders used by the node code: protein description details, a peptide match with its
 * modifications and protein id, and a StringWriter that reports UTF-8. A plain StringWriter
 * reports UTF-16, and writers that read the Encoding property, such as an XmlWriter, put that
 * encoding into their output.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using TopDown.Biochemistry;
using TopDown.Tools;

namespace TopDown.Thermo.Discoverer
{
    public class DescriptionInfo
    {
        public string UniProtId { get; set; }
        public string Accession { get; set; }

        /// <summary>
        /// User named description determined by user. If none protein fasta description will be used
        /// </summary>
        public string Description { get; set; }

        public int MissedCleavages { get; set; }
    }

    public class PeptideHitInfo
    {
        public IEnumerable<IIndexedModification> Modifications { get; set; }
        public global::Thermo.Magellan.BL.Data.PeptideMatch PeptideMatch { get; set; }
        public int ProteinId { get; set; }
    }

    public sealed class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
