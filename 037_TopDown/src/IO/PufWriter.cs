/*
 * Writes mass spectrometry experiments as PUF XML: a data_set root holding ms-ms_experiment
 * elements, each with instrument data (intact and fragment mass lists) and analyses that carry
 * search parameters, tag lists and hit results. SerializeExperiments and WriteExperiments each
 * produce a complete document in one call. OpenForWriting, AppendExperiment or AppendExperiments,
 * and CloseFile instead share the _xmlWriter field and must be called in that order, with data_set
 * left open between calls. Every private Write method takes the writer as a parameter and writes
 * start and end tags in matched pairs, so each leaves the writer at the nesting depth it found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text;
using System.Globalization;

namespace TopDown.IO
{
    /// <summary>
    /// One observed peak matched to a theoretical fragment, written as a match element inside
    /// matching_fragment.
    /// </summary>
    public class PufMatch 
    {
         public int Id { get; set; }
 
        public double MassDifferenceDa { get; set; }
         public double MassDifferencePPM { get; set; }
         /// <summary>
         /// When true, an empty delta_m element is written after the two mass differences.
         /// </summary>
         public bool IsDeltaM { get; set; }
 
     }
 
     public class PufWriter : IDisposable
     {
 
        /// <summary>
        /// Non-null only between OpenForWriting and CloseFile; the open, append and close methods
        /// all test it.
        /// </summary>
        private XmlWriter _xmlWriter;
 
        /// <summary>
        /// Serializes a list of PufExperiment objects to an in-memory string representation.
        /// </summary>
        /// <param name="experiments">An IEnumerable list of PufExperiment objects</param>
        /// <returns>XML formatted string</returns>
        public string SerializeExperiments(IEnumerable<PufExperiment> experiments)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, Encoding = Encoding.ASCII }))
            {
                // The declaration is written as fixed text, so the returned string declares utf-8
                // whatever the writer's own Encoding setting.
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                writer.WriteStartElement("data_set");
                // Unlike the file-writing paths, the string form also puts owner and type
                // attributes on data_set.
                writer.WriteAttributeString("owner", "none");
                writer.WriteAttributeString("type", "web_account");
                writer.WriteAttributeString("version", "1.1");
                foreach (PufExperiment exp in experiments)
                {
                    WriteExperiment(writer, exp);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Close flushes all buffered output into sb; the string is read only after the
                // using block ends.
                writer.Close();
            }
            return sb.ToString();
        }
 
        /// <summary>
        /// Takes an IEnumerable list of PufExperiment objects, serializes them to XML, and writes them to an output file.
        /// </summary>
        /// <param name="experiments">IEnumerable of PufExperiment objects</param>
        /// <param name="outputFileName">Output XML file path. Should typically end in .pufx extension.</param>
        public void WriteExperiments(IEnumerable<PufExperiment> experiments, string outputFileName)
        {
            // Creates or overwrites outputFileName and never touches _xmlWriter, so it can run
            // while a streaming file is open.
            using (XmlWriter writer = XmlWriter.Create(outputFileName, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
            {
                // The declaration comes from WriteStartDocument with the UTF8 setting, and
                // data_set gets only the version attribute, matching OpenForWriting.
                writer.WriteStartDocument();
                writer.WriteStartElement("data_set");
                writer.WriteAttributeString("version", "1.1");
                foreach (PufExperiment exp in experiments)
                {
                    WriteExperiment(writer, exp);
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
            }
        }
 
 
 
         /// <summary>
         /// Serializes the given PufExperiment object in PUF format to the given output stream, in XML.
         /// </summary>
         /// <param name="writer">Output xml stream. Ensure that the file has been opened and is ready for writing.</param>
         /// <param name="experiment">PufExperiment to write to output.</param>
         private void WriteExperiment(XmlWriter writer, PufExperiment experiment)
         {
             // Children appear in this order: comment, instrument_data, then one analysis element
             // per entry in Analyses.
             writer.WriteStartElement("ms-ms_experiment");
             writer.WriteAttributeString("id", experiment.Id.ToString());
             writer.WriteAttributeString("source", experiment.Source);
             writer.WriteElementString("comment", experiment.Comment);
 
             WriteInstrumentData(writer, experiment);
 
             foreach (PufAnalysis search in experiment.Analyses)
             {
                 WriteSearch(writer, search);
             }
 
             writer.WriteEndElement();
         }
 
 
         /// <summary>
         /// Writes the instrument data of the given PufExperiment object to the given output stream, in XML.
         /// </summary>
         /// <param name="writer">Output xml stream. Ensure that the file has been opened and is ready for writing.</param>
         /// <param name="experiment">PufExperiment whose instrument data is written.</param>
         private void WriteInstrumentData(XmlWriter writer, PufExperiment experiment)
         {
             // Both lists are always written, as empty elements when their collections have no
             // items; only the tag name passed to WriteMassNode differs between them.
             writer.WriteStartElement("instrument_data");
             writer.WriteElementString("fragmentation_method", experiment.FragmentationMethod);
             writer.WriteElementString("ion_type", experiment.IonType);
             writer.WriteStartElement("intact_list");
             foreach (PufMassNode intact in experiment.Intacts)
             {
                 WriteMassNode(writer, intact, "intact");
             }
             writer.WriteEndElement();
 
             writer.WriteStartElement("fragment_list");
             foreach (PufMassNode fragment in experiment.Fragments)
             {
                 WriteMassNode(writer, fragment, "fragment");
             }
             writer.WriteEndElement();
 
             writer.WriteEndElement();
         }
 
 
         /// <summary>
         /// Numbers use ToString with the invariant culture, so a period decimal separator
         /// appears in the XML whatever the current culture.
         /// </summary>
         private void WriteMassNode(XmlWriter writer, PufMassNode massNode, string tagName)
         {
             writer.WriteStartElement(tagName);
             writer.WriteAttributeString("id", massNode.Id.ToString());
             writer.WriteElementString("mz_monoisotopic", massNode.MonoisotopicMz.ToString(CultureInfo.InvariantCulture));
             writer.WriteElementString("mz_average", massNode.AverageMz.ToString(CultureInfo.InvariantCulture));
             writer.WriteElementString("mass_monoisotopic", massNode.MonoisotopicMass.ToString(CultureInfo.InvariantCulture));
             writer.WriteElementString("mass_average", massNode.AverageMass.ToString(CultureInfo.InvariantCulture));
             writer.WriteElementString("intensity", massNode.Intensity.ToString(CultureInfo.InvariantCulture));
             writer.WriteEndElement();
         }
 
         private void WriteSearch(XmlWriter writer, PufAnalysis search)
         {
             // Children appear in this order: comment, search_parameters, any tag_list elements,
             // then results when present.
             writer.WriteStartElement("analysis");
             writer.WriteAttributeString("id", search.Id.ToString());
             writer.WriteAttributeString("type", search.Type);
             writer.WriteElementString("comment", search.Comment);
             WriteSearchParameters(writer, search);
             WriteTagLists(writer, search.TagLists);
             WriteResult(writer, search.Results);
             writer.WriteEndElement();
         }
 
         private void WriteSearchParameters(XmlWriter writer, PufAnalysis search)
         {
             // Sequence-tag analyses omit the ptm_list and hit_criteria sections; every other type
             // string, including unknown ones, writes both.
             bool isSequenceTag = search.Type == "sequence_tag";
 
             writer.WriteStartElement("search_parameters");
 
             // database
             if (search.Database != null)
             {
                 writer.WriteStartElement("database");
                 writer.WriteElementString("internal_name", search.Database.InternalName);
                 writer.WriteElementString("display", search.Database.DisplayName);
                 writer.WriteEndElement();
             }
 
             // sequence
             if (search.Sequence != null)
             {
                 writer.WriteStartElement("sequence");
                 if (!string.IsNullOrEmpty(search.Sequence.Resid))
                 {
                     writer.WriteElementString("resid", search.Sequence.Resid);
                 }
 
                 if (!string.IsNullOrEmpty(search.Sequence.Format))
                 {
                     writer.WriteElementString("format", search.Sequence.Format);
                 }
 
                 if (!string.IsNullOrEmpty(search.Sequence.Display))
                 {
                     writer.WriteElementString("display", search.Sequence.Display);
                 }
                 writer.WriteEndElement();
             }
 
             if (!isSequenceTag)
             {
                 WriteParameterCollection(writer, search.PtmList, "ptm_list");
             }
 
             WriteParameterCollection(writer, search.FixedModificationList, "fixed_modification_list");
             WriteParameterCollection(writer, search.TerminalModificationList, "terminal_modification_list");
             // With no name, the general parameters go directly inside search_parameters without a
             // wrapper element.
             WriteParameterCollection(writer, search.SearchParameters);
 
 
             if (!isSequenceTag)
             {
                 WriteHitCriteria(writer, search.HitCriteria);
             }
 
             writer.WriteEndElement();
 
         }
 
         /// <summary>
         /// Each parameter becomes an element named after par.Name, with its name/value pairs as
         /// attributes and par.Value as text. For example, a parameter named tolerance with
         /// attribute units set to ppm and value 10 becomes a tolerance element with that attribute
         /// and text 10. With name null, no wrapper element is opened or closed. Attributes come
         /// before WriteValue because XmlWriter accepts attributes only before element content.
         /// </summary>
         private void WriteParameterCollection(XmlWriter writer, IEnumerable<PufSearchParameter> parameters, string name = null)
         {
             if (name != null)
             {
                 writer.WriteStartElement(name);
             }
             foreach (PufSearchParameter par in parameters)
             {
                 writer.WriteStartElement(par.Name);
                 foreach (PufNameValuePair att in par.Attributes)
                 {
                     writer.WriteAttributeString(att.Name, att.Value);
                 }
 
                 writer.WriteValue(par.Value);
                 writer.WriteEndElement();
             }
             if (name != null)
             {
                 writer.WriteEndElement();
             }
         }
 
         private void WriteHitCriteria(XmlWriter writer, PufHitCriteria hitCriteria)
         {
             writer.WriteStartElement("hit_criteria");
             writer.WriteAttributeString("max", hitCriteria.Max.ToString());
             // The hit criteria object is itself enumerated as parameters, so its items become
             // children of hit_criteria after the max attribute.
             WriteParameterCollection(writer, hitCriteria);
             writer.WriteEndElement();
         }
 
 
 
         /// <summary>
         /// Tag lists go straight into the analysis with no enclosing list element, one tag_list
         /// per item.
         /// </summary>
         private void WriteTagLists(XmlWriter writer, IEnumerable<PufTagList> tagLists)
         {
             foreach (PufTagList taglist in tagLists)
             {
                 writer.WriteStartElement("tag_list");
                 writer.WriteElementString("tag_string", taglist.TagString);
                 writer.WriteElementString("fragments_used", taglist.FragmentsUsed);
                 writer.WriteEndElement();
             }
 
         }
 
         private void WriteResult(XmlWriter writer, PufResults searchResult)
         {
             // Null results produce no results element at all. A non-null value always produces
             // one, with the legend only when it is non-empty.
             if (searchResult == null)
             {
                 return;
             }
 
             writer.WriteStartElement("results");
             foreach (PufHitList hitlist in searchResult.HitLists)
             {
                 WriteHitList(writer, hitlist);
             }
 
             if (!string.IsNullOrEmpty(searchResult.Legend))
             {
                 writer.WriteElementString("legend", searchResult.Legend);
             }
             writer.WriteEndElement();
         }
 
         private void WriteHitList(XmlWriter writer, PufHitList hl)
         {
             writer.WriteStartElement("hit_list");
             // An empty hit list still produces a hit_list element carrying only intact_id.
             writer.WriteAttributeString("intact_id", hl.IntactId.ToString());
 
             foreach (PufHit hit in hl.Hits)
             {
                 WriteHit(writer, hit);
             }
 
             writer.WriteEndElement();
         }
 
         private void WriteHit(XmlWriter writer, PufHit hit)
         {
             writer.WriteStartElement("hit");
             writer.WriteAttributeString("id", hit.Id.ToString());
             // A non-empty MatchingTagList selects the sequence-tag form: gene id, sequence,
             // description, seqtag score and tags. Anything else, null included, selects the full
             // form with protein form, flags, masses, scores and matched fragments.
             if (hit.MatchingTagList != null && hit.MatchingTagList.Count > 0)
             {
                 writer.WriteElementString("matching_gene_id", hit.MatchingGeneId.ToString());
                 writer.WriteStartElement("matching_sequence");
                 writer.WriteElementString("resid", hit.MatchingSequence.Resid);
                 writer.WriteElementString("format", hit.MatchingSequence.Format);
                 writer.WriteElementString("display", hit.MatchingSequence.Display);
                 writer.WriteEndElement();
                 writer.WriteElementString("description", hit.Description);
                 writer.WriteElementString("seqtag_score", hit.SeqTagScore.ToString(CultureInfo.InvariantCulture));
                 writer.WriteStartElement("matching_tag_list");
                 foreach (string t in hit.MatchingTagList)
                 {
                     writer.WriteElementString("matching_tag", t);
                 }
                 writer.WriteEndElement();
             }
             else
             {
                 writer.WriteElementString("matching_gene_id", hit.MatchingGeneId.ToString());
                 writer.WriteElementString("protein_form", hit.ProteinForm.ToString());
                 writer.WriteElementString("description", hit.Description);
                 // Booleans are written as lowercase literals; bool.ToString would give True or
                 // False.
                 writer.WriteElementString("signalp", hit.Signalp ? "true" : "false");
                 writer.WriteElementString("propep", hit.Propep ? "true" : "false");
                 writer.WriteStartElement("matching_sequence");
                 writer.WriteElementString("resid", hit.MatchingSequence.Resid);
                 writer.WriteElementString("format", hit.MatchingSequence.Format);
                 writer.WriteElementString("display", hit.MatchingSequence.Display);
                 writer.WriteEndElement();
                 writer.WriteElementString("sequence_length", hit.SequenceLength.ToString());
                 // Doubles use the invariant culture, so a decimal point, not a comma, appears in
                 // every locale.
                 writer.WriteElementString("theoretical_mass", hit.TheoreticalMass.ToString(CultureInfo.InvariantCulture));
                 writer.WriteElementString("mass_difference_da", hit.MassDifferenceDa.ToString(CultureInfo.InvariantCulture));
                 writer.WriteElementString("mass_difference_ppm", hit.MassDifferencePPM.ToString(CultureInfo.InvariantCulture));
                 WriteScores(writer, hit.Scores);
                 WriteMatchingFragments(writer, hit.MatchingFragmentList);
             }
             writer.WriteEndElement();
         }
 
 
         /// <summary>
         /// Each score pair becomes a child element named by the pair's Name, so each Name must be
         /// a valid XML element name or XmlWriter throws.
         /// </summary>
         private void WriteScores(XmlWriter writer, IEnumerable<PufNameValuePair> scores)
         {
             writer.WriteStartElement("score");
             foreach (var nvp in scores)
             {
                 writer.WriteElementString(nvp.Name, nvp.Value);
             }
             writer.WriteEndElement();
         }
 
         private void WriteMatchingFragments(XmlWriter writer, PufMatchingFragmentList list)
         {
             writer.WriteStartElement("matching_fragment_list");
             // total is always written. The ion-count attributes must all come before the first
             // matching_fragment child, since XmlWriter accepts attributes only before element
             // content.
             writer.WriteAttributeString("total", list.Total.ToString());
             // An ion pair is written only when at least one of its counts is nonzero, and then
             // each count only if it is not negative. Examples: B 5 and Y 0 give B-Ions 5 and
             // Y-Ions 0; both 0 give neither; B -1 and Y 3 give only Y-Ions 3.
             if (list.BIons != 0 || list.YIons != 0)
             {
                 if (list.BIons >= 0)
                 {
                     writer.WriteAttributeString("B-Ions", list.BIons.ToString());
                 }
                 if (list.YIons >= 0)
                 {
                     writer.WriteAttributeString("Y-Ions", list.YIons.ToString());
                 }
             }
 
             if (list.CIons != 0 || list.ZdotIons != 0)
             {
                 if (list.CIons >= 0)
                 {
                     writer.WriteAttributeString("C-Ions", list.CIons.ToString());
                 }
                 if (list.ZdotIons >= 0)
                 {
                     writer.WriteAttributeString("Zdot-Ions", list.ZdotIons.ToString());
                 }
             }
 
             if (list.AIons != 0 || list.XIons != 0)
             {
                 if (list.AIons >= 0)
                 {
                     writer.WriteAttributeString("A-Ions", list.AIons.ToString());
                 }
                 if (list.XIons >= 0)
                 {
                     writer.WriteAttributeString("X-Ions", list.XIons.ToString());
                 }
             }
             // One matching_fragment per entry, each giving its name, its theoretical mass and
             // every match.
             foreach (PufMatchingFragment fragment in list.MatchingFragments)
             {
                 writer.WriteStartElement("matching_fragment");
                 writer.WriteElementString("name", fragment.Name);
                 writer.WriteElementString("theoretical_mass", fragment.TheoreticalMass.ToString(CultureInfo.InvariantCulture));
                 foreach (PufMatch m in fragment.Matches)
                 {
                     writer.WriteStartElement("match");
                     writer.WriteAttributeString("id", m.Id.ToString());
                     writer.WriteElementString("mass_difference_da", m.MassDifferenceDa.ToString(CultureInfo.InvariantCulture));
                     writer.WriteElementString("mass_difference_ppm", m.MassDifferencePPM.ToString(CultureInfo.InvariantCulture));
                     if (m.IsDeltaM)
                     {
                         writer.WriteStartElement("delta_m");
                         writer.WriteEndElement();
                     }
                     writer.WriteEndElement();
                 }
                 writer.WriteEndElement();
             }//end foreach
             writer.WriteEndElement();
         }
 
         /// <summary>
         /// Opens a file for writing and writes the XML header.
         /// </summary>
         /// <param name="outputFileName">Output XML file path.</param>
         /// 
         public void OpenForWriting(string outputFileName)
         {
             // Only one streaming file can be open at a time; a second call before CloseFile
             // throws and leaves the open file as it is.
             if (_xmlWriter != null)
             {
                 throw new Exception("A file is already open for writing.");
             }
             _xmlWriter= XmlWriter.Create(outputFileName, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 });
             _xmlWriter.WriteStartDocument();
             // data_set stays open so later appends land inside it; CloseFile writes its end tag.
             _xmlWriter.WriteStartElement("data_set");
             _xmlWriter.WriteAttributeString("version", "1.1");
         }
 
         /// <summary>
         /// Appends the given experiment at the current stream position.
         /// </summary>
         /// <param name="experiment"> Experiment to append.</param>
         /// 
         public void AppendExperiment(PufExperiment experiment)
         {
             // OpenForWriting must come first; experiments are written in call order directly into
             // the open data_set.
             if (_xmlWriter == null)
             {
                 throw new Exception("No file is open for writing.");
             }
             WriteExperiment(_xmlWriter,experiment);
         }
 
         /// <summary>
         /// Writes a collection of Experiment objects to the opened PUF file.
         /// </summary>
         /// <param name="experiments">An IEnumerable list of PufExperiment objects.</param>
         /// 
         public void AppendExperiments(IEnumerable<PufExperiment> experiments)
         {
             if (_xmlWriter == null)
             {
                 throw new Exception("No file is open for writing.");
             }
             foreach (var exp in experiments)
             {
                 WriteExperiment(_xmlWriter, exp);
             }
 
         }
 
        /// <summary>
        /// Closes off the opened PUF file.
        /// </summary>
        public void CloseFile()
        {
            // Does nothing when no file is open. Clearing the field lets OpenForWriting be called
            // again for a new file.
            if (_xmlWriter != null)
            {
                _xmlWriter.WriteEndElement();
                _xmlWriter.WriteEndDocument();
                _xmlWriter.Close();
                _xmlWriter = null;
            }
        }
 
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only closes the writer; it writes no end tags itself and does not clear the field.
            // After CloseFile the field is null and this does nothing.
            if (_xmlWriter != null)
            {
                _xmlWriter.Close();
            }
        }
    }
}
