/*
 * Loads the whole mzIdentML document into memory once, then each Get method scans it for elements
 * with one local name and turns each into a model object. The Get results are lazy, so every
 * enumeration rescans the document and builds new objects. Evidences refer to proteoforms and
 * database sequences only by id strings, which the caller joins. Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TopDown.Annotator.Shared.Models
{
    /// <summary>
    /// Reads the sequence collection of an mzIdentML file: DBSequence elements (database
    /// sequences), Peptide elements (proteoforms, with their modifications) and PeptideEvidence
    /// elements (where each proteoform lies in a database sequence). Element names are matched
    /// without their namespace; the document is read once, when the reader is made.
    /// </summary>
    public class MzIdentMLReader : IDisposable
    {
        private readonly XDocument _document;

        public MzIdentMLReader(Stream stream)
        {
            // The whole stream is parsed here, so malformed XML throws from the constructor rather
            // than from the Get methods.
            _document = XDocument.Load(stream);
        }

        public IEnumerable<MzIdentMLDatabaseSequence> GetDatabaseSequenceCollection()
        {
            // A missing attribute gives a null Id or Accession, and a missing Seq child gives a
            // null Sequence. The description is the value of the first cvParam with accession
            // MS:1001088, or null if there is none.
            return Elements("DBSequence").Select(x => new MzIdentMLDatabaseSequence
            {
                Id = (string)x.Attribute("id"),
                Accession = (string)x.Attribute("accession"),
                Sequence = Child(x, "Seq")?.Value.Trim(),
                ProteinDescription = CvParams(x).FirstOrDefault(p => p.Accession == "MS:1001088")?.Value
            });
        }

        public IEnumerable<MzIdentMLProteoform> GetProteoforms()
        {
            return Elements("Peptide").Select(x => new MzIdentMLProteoform
            {
                Id = (string)x.Attribute("id"),
                Sequence = Child(x, "PeptideSequence")?.Value.Trim(),
                Modifications = x.Elements().Where(m => m.Name.LocalName == "Modification").Select(m => new MzIdentMLModification
                {
                    IsoformSequenceIndex = int.Parse((string)m.Attribute("location") ?? "0", CultureInfo.InvariantCulture),
                    MonoisotopicMassDelta = (string)m.Attribute("monoisotopicMassDelta") is string delta ? double.Parse(delta, CultureInfo.InvariantCulture) : null,
                    CvParams = CvParams(m).ToList()
                }).ToList()
            });
        }

        public IEnumerable<MzIdentMLProteoformEvidence> GetProteoformEvidences()
        {
            return Elements("PeptideEvidence").Select(x => new MzIdentMLProteoformEvidence
            {
                Id = (string)x.Attribute("id"),
                DatabaseSequenceId = (string)x.Attribute("dBSequence_ref"),
                ProteoformId = (string)x.Attribute("peptide_ref"),
                Start = int.Parse((string)x.Attribute("start") ?? "1", CultureInfo.InvariantCulture),
                End = int.Parse((string)x.Attribute("end") ?? "0", CultureInfo.InvariantCulture)
            });
        }

        public void Dispose()
        {
            // The document is read in the constructor; nothing stays open.
        }

        private IEnumerable<XElement> Elements(string localName)
        {
            // Descendants searches every depth, so a matching element anywhere in the document
            // counts, whatever its namespace.
            return _document.Descendants().Where(x => x.Name.LocalName == localName);
        }

        private static XElement Child(XElement element, string localName)
        {
            return element.Elements().FirstOrDefault(x => x.Name.LocalName == localName);
        }

        private static IEnumerable<MzIdentMLCvParam> CvParams(XElement element)
        {
            // Only direct cvParam children are read. Other child elements are skipped.
            return element.Elements().Where(x => x.Name.LocalName == "cvParam").Select(x => new MzIdentMLCvParam
            {
                Accession = (string)x.Attribute("accession"),
                CvRef = (string)x.Attribute("cvRef"),
                Name = (string)x.Attribute("name"),
                Value = (string)x.Attribute("value")
            });
        }
    }
}
