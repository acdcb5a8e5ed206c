/*
 * Turns experiment XML into the object model from PufTypes by hand-written descent over an
 * XmlReader. Each private Parse method starts with the reader on the start tag of its element and
 * reads forward to the matching end tag. It dispatches child elements by name to further Parse
 * methods, and it leaves the reader on that end tag so the caller's loop carries on after it.
 * ParseXml and ParseFile yield every ms-ms_experiment lazily, while ParseExperiment parses one
 * experiment, such as the span PufLocator cuts from a file.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using TopDown.InstrumentData;
using TopDown.Tools;

#endregion

namespace TopDown.IO
{
    public class PufParser
    {
        public PufMetaData GetMetaData(string path)
        {
            return null;
        }

        public IEnumerable<PufExperiment> ParseXml(string xml)
        {
            return ParseAux(XmlReader.Create(new StringReader(xml)));
        }

        public IEnumerable<PufExperiment> ParseFile(string path)
        {
			return ParseAux(XmlReader.Create(path));
        }

		/// <summary>
		/// The string must hold one ms-ms_experiment element as its root; MoveToContent in
		/// ParseExperimentAux steps past any declaration or whitespace onto it.
		/// </summary>
		public PufExperiment ParseExperiment(string xml)
		{
			return ParseExperimentAux(XmlReader.Create(new StringReader(xml)));
		}

		/// <summary>
		/// The reader is created when ParseXml or ParseFile is called, but nothing is read until
		/// enumeration starts, and Close runs only if enumeration reaches the end.
		/// </summary>
		private IEnumerable<PufExperiment> ParseAux(XmlReader reader)
		{
			reader.MoveToContent();
			
			while (reader.Read())
			{
				// When ParseExperimentAux returns, the reader sits on the experiment's end tag, so
				// the next Read moves past it.
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ms-ms_experiment")
				{
					yield return ParseExperimentAux(reader);
				}
			}
			reader.Close();
		}

		private PufExperiment ParseExperimentAux(XmlReader reader)
		{
			reader.MoveToContent();
                
			// Convert.ToInt32 gives 0 for a missing id attribute and throws on non-numeric text.
			var experiment = new PufExperiment { Id = Convert.ToInt32(reader.GetAttribute("id"))};
			experiment.Source = reader.GetAttribute("source");

			while (reader.Read())
			{
				// Child parsers consume their own subtrees, so only this experiment's own end tag
				// stops the loop here.
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ms-ms_experiment")
					break;

				// Unknown elements are not skipped as a whole: the loop still visits their
				// children, so a comment, instrument_data or analysis nested inside one is parsed
				// as well.
				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "comment")
				{
					// ReadString leaves the reader on the comment's end tag; surrounding
					// whitespace is trimmed.
					experiment.Comment = reader.ReadString().Trim();
				}
				else if (reader.Name == "instrument_data")
				{
					ParseInstrumentData(reader, experiment);
				}
				else if (reader.Name == "analysis")
				{
					var search = ParseSearch(reader);
					if (search != null)
						experiment.Analyses.Add(search);
				}
			}

			return experiment;
		}

		private void ParseInstrumentData(XmlReader reader, PufExperiment exp)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "instrument_data")
					break;
				
				if (reader.NodeType != XmlNodeType.Element) continue;

				// fragmentation_method and ion_type are stored as raw, untrimmed text.
				if (reader.Name == "fragmentation_method")
				{
					exp.FragmentationMethod = reader.ReadString();
				}
				else if (reader.Name == "ion_type")
				{
					exp.IonType = reader.ReadString();
				}
				else if (reader.Name == "intact_list")
				{
					ParseMassNodeList(reader, "intact_list", exp.Intacts);
				}
				else if (reader.Name == "fragment_list")
				{
					ParseMassNodeList(reader, "fragment_list", exp.Fragments);
				}
			}
		}

		private void ParseMassNodeList(XmlReader reader, string tagName, ICollection<PufMassNode> massNodeList)
		{
			// An empty element has no end tag, so without this return the loop would read on
			// through later siblings while looking for one.
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == tagName)
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;
						
				// Either name is accepted under either list; ParseMassNode uses the element's own
				// name to find its end.
				if (reader.Name == "intact" || reader.Name == "fragment")
				{
					massNodeList.Add(ParseMassNode(reader));
				}
			}
		}

		private PufMassNode ParseMassNode(XmlReader reader)
		{
			var id = Convert.ToInt32(reader.GetAttribute("id"));
			var tag = new PufMassNode { Id = id };
			var nodeName = reader.Name;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName)
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "mz_monoisotopic")
				{
					tag.MonoisotopicMz = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "mz_average")
				{
					tag.AverageMz = XmlConvert.ToDouble(reader.ReadString());
				}
				// Starts a separate if chain, so this check also runs after an m/z element was
				// read. ReadString leaves the reader on that element's end tag, so nothing
				// matches here in that case.
				if (reader.Name == "mass_monoisotopic")
				{
					tag.MonoisotopicMass = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "mass_average")
				{
					tag.AverageMass = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "intensity")
				{
					tag.Intensity = XmlConvert.ToDouble(reader.ReadString());
				}
			}

			return tag;
		}
		
		private PufAnalysis ParseSearch(XmlReader reader)
		{
			// Type stays null when its attribute is absent, and a missing id gives 0.
			var type = reader.GetAttribute("type");
			var search = new PufAnalysis { Type = type };
			search.Id =  Convert.ToInt32(reader.GetAttribute("id"));

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "analysis")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				// Only a comment inside this analysis lands here, since this method consumes the
				// analysis subtree before ParseExperimentAux can see it.
				if (reader.Name == "comment")
				{
					search.Comment = reader.ReadString().Trim();
				}
				else if (reader.Name == "search_parameters")
				{
					ParseSearchParameters(reader, search);
				}
				else if (reader.Name == "tag_list")
				{
					ParseTagList(reader, search.TagLists);
				}
				else if (reader.Name == "results")
				{
					// A later results element replaces an earlier one, and Results stays null if
					// none appears.
					search.Results = ParseResults(reader);
				}
			}

			return search;
		}

		private void ParseSearchParameters(XmlReader reader, PufAnalysis analysis)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "search_parameters")
					break;

				// Empty elements are skipped before dispatch. An empty database, sequence or list
				// therefore leaves the analysis unchanged, an empty hit_criteria does not set Max,
				// and an empty plain parameter is not recorded. This also keeps ParseGenericList,
				// which has no empty-element check, from reading past the end.
				if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement) continue;

				if (reader.Name == "database")
				{
					analysis.Database = ParseDatabase(reader);
				}
				else if (reader.Name == "sequence")
				{
					analysis.Sequence = ParseSequence(reader);
				}
				else if (reader.Name == "ptm_list")
				{
					ParseGenericList(reader, "ptm_list", analysis.PtmList);
				}
				else if (reader.Name == "fixed_modification_list")
				{
					ParseGenericList(reader, "fixed_modification_list", analysis.FixedModificationList);
				}
				else if (reader.Name == "hit_criteria")
				{
					ParseHitCriteria(reader, analysis.HitCriteria);
				}
				else
				{
					// Any other element becomes a name/value parameter together with its
					// attributes.
					analysis.SearchParameters.Add(CreateParameter(reader));
				}
			}
		}

		private PufDatabase ParseDatabase(XmlReader reader)
		{
			var database = new PufDatabase();

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "database")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				// Only internal_name and display are kept, and a repeated one overwrites the
				// earlier value.
				if (reader.Name == "internal_name")
					database.InternalName = reader.ReadString();
				else if (reader.Name == "display")
					database.DisplayName = reader.ReadString();
			}

			return database;
		}

		private PufSequence ParseSequence(XmlReader reader)
		{
			var seq = new PufSequence();
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "sequence")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "resid")
					seq.Resid = reader.ReadString();
				else if (reader.Name == "format")
					seq.Format = reader.ReadString();
				else if (reader.Name == "display")
					seq.Display = reader.ReadString();
			}
			return seq;
		}

		/// <summary>
		/// Each child element becomes one parameter through CreateParameter, whose ReadString ends
		/// on that child's end tag, so the next Read moves on to the following sibling.
		/// </summary>
		private void ParseGenericList(XmlReader reader, string name, ICollection<PufSearchParameter> list)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
					break;
				if (reader.NodeType != XmlNodeType.Element) continue;
				list.Add(CreateParameter(reader));
			}
		}

		private void ParseHitCriteria(XmlReader reader, PufHitCriteria hitCriteria)
		{
			// A missing max attribute gives 0; the criteria object is itself the collection the
			// entries are added to.
			hitCriteria.Max = Convert.ToInt32(reader.GetAttribute("max"));
			ParseGenericList(reader, "hit_criteria", hitCriteria);
		}

		private void ParseTagList(XmlReader reader, ICollection<PufTagList> tagLists)
		{
			// Each tag_list element adds exactly one entry, even when empty, in which case both
			// strings stay null.
			var tagList = new PufTagList();

			if (reader.IsEmptyElement)
			{
				tagLists.Add(tagList);
				return;
			}

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "tag_list")
					break;
				if (reader.NodeType != XmlNodeType.Element) continue;
				if (reader.Name == "tag_string")
					tagList.TagString = reader.ReadString();
				else if (reader.Name == "fragments_used")
					tagList.FragmentsUsed = reader.ReadString();
			}

			tagLists.Add(tagList);
		}

		private PufSearchParameter CreateParameter(XmlReader reader)
		{
			var attributes = new Collection<PufNameValuePair>();

			// Attributes are collected first, then MoveToElement puts the reader back on the
			// element; without it, Name would be the last attribute's name and ReadString would
			// not read the element's text.
			if (reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					attributes.Add(new PufNameValuePair(reader.Name, reader.Value));
				}

				reader.MoveToElement();
			}

			// Example: <x a="1">2</x> gives name x, value 2 and one attribute a=1.
			var parameter = new PufSearchParameter(reader.Name, reader.ReadString());
			parameter.Attributes.AddRange(attributes);

			return parameter;
		}

		private PufResults ParseResults(XmlReader reader)
		{
			var results = new PufResults();

			// An empty results element gives a results object with no hit lists.
			if (reader.IsEmptyElement)
				return results;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "results")
					break;
				if (reader.NodeType != XmlNodeType.Element) continue;
				if (reader.Name == "hit_list")
				{
					results.HitLists.Add(ParseHitList(reader));
				}
			}

			return results;
		}

		private PufHitList ParseHitList(XmlReader reader)
		{
			// A missing intact_id gives 0; an empty hit_list still produces a list carrying that
			// id.
			var intactRef = Convert.ToInt32(reader.GetAttribute("intact_id"));
			var hitList = new PufHitList { IntactId = intactRef };
			
			if (reader.IsEmptyElement)
				return hitList;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "hit_list")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "hit")
				{
					hitList.Hits.Add(ParseHit(reader));
				}
			}
			return hitList;

		}

		private PufHit ParseHit(XmlReader reader)
		{
			var hit = new PufHit();
				hit.Id = Convert.ToInt32(reader.GetAttribute("id"));

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "hit")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				// Names such as theoretical_mass and mass_difference_da also occur inside matching
				// fragments, but ParseMatchingFragmentList consumes that subtree, so they never
				// overwrite the hit's own values here.
				if (reader.Name == "matching_fragment_list")
				{
					ParseMatchingFragmentList(reader, hit.MatchingFragmentList);
				}
				else if (reader.Name == "score")
				{
					ParseScores(reader, hit.Scores);
				}
				else if (reader.Name == "matching_gene_id")
				{
					// matching_gene_id, protein_form and sequence_length go through
					// XmlConvert.ToInt32, which throws on empty or non-numeric text.
					hit.MatchingGeneId = XmlConvert.ToInt32(reader.ReadString());
				}
				else if (reader.Name == "protein_form")
				{
					hit.ProteinForm = XmlConvert.ToInt32(reader.ReadString());
				}
				else if (reader.Name == "description")
				{
					hit.Description = reader.ReadString();
				}
				else if (reader.Name == "basic_seq")
				{
					hit.BasicSeq = reader.ReadString();
				}
				else if (reader.Name == "signalp")
				{
					// XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws on anything
					// else.
					hit.Signalp = XmlConvert.ToBoolean(reader.ReadString());
				}
				else if (reader.Name == "propep")
				{
					hit.Propep = XmlConvert.ToBoolean(reader.ReadString());
				}
				else if (reader.Name == "resid")
				{
					// resid, format and display fill the MatchingSequence that the PufHit
					// constructor created.
					hit.MatchingSequence.Resid = reader.ReadString();
				}
				else if (reader.Name == "format")
				{
					hit.MatchingSequence.Format = reader.ReadString();
				}
				else if (reader.Name == "display")
				{
					hit.MatchingSequence.Display = reader.ReadString();
				}
				else if (reader.Name == "sequence_length")
				{
					hit.SequenceLength = XmlConvert.ToInt32(reader.ReadString());
				}
				else if (reader.Name == "theoretical_mass")
				{
					hit.TheoreticalMass = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "mass_difference_da")
				{
					hit.MassDifferenceDa = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "mass_difference_ppm")
				{
					hit.MassDifferencePPM = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "seqtag_score")
				{
					hit.SeqTagScore = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "matching_tag_list")
				{
					ParseMatchingTagList(reader, hit.MatchingTagList);
				}
			}

			return hit;
		}

		private void ParseScores(XmlReader reader, ICollection<PufNameValuePair> scores)
		{
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "score")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				// Every child element of score becomes a name/value pair in document order, with
				// its text kept as a string.
				scores.Add(new PufNameValuePair(reader.Name, reader.ReadString()));
			}
		}

		private void ParseMatchingFragmentList(XmlReader reader, PufMatchingFragmentList list)
		{
			// Attributes are read before the empty-element check so the counts are kept even for
			// an empty list; missing ones give 0.
			var total = Convert.ToInt32(reader.GetAttribute("total"));
			list.Total = total;

			list.BIons = GetIonCount(reader, "B-Ions");
			list.CIons = GetIonCount(reader, "C-Ions");
			list.YIons = GetIonCount(reader, "Y-Ions");
			list.ZdotIons = GetIonCount(reader, "Zdot-Ions");

			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "matching_fragment_list")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "matching_fragment")
				{
					list.MatchingFragments.Add(ParseMatchingFragment(reader));
				}
			}
		}

		private PufMatchingFragment ParseMatchingFragment(XmlReader reader)
		{
			var fragment = new PufMatchingFragment();

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "matching_fragment")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "name")
				{
					fragment.Name = reader.ReadString();
				}
				else if (reader.Name == "theoretical_mass")
				{
					fragment.TheoreticalMass = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "match")
				{
					fragment.Matches.Add(ParseMatch(reader));
				}
			}
		
			return fragment;
		}

		/// <summary>
		/// A missing id gives 0, and differences that are not present stay 0.
		/// </summary>
		private PufMatch ParseMatch(XmlReader reader)
		{
			var id = Convert.ToInt32(reader.GetAttribute("id"));
			var match = new PufMatch { Id = id };

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "match")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				if (reader.Name == "mass_difference_da")
				{
					match.MassDifferenceDa = XmlConvert.ToDouble(reader.ReadString());
				}
				else if (reader.Name == "mass_difference_ppm")
				{
					match.MassDifferencePPM = XmlConvert.ToDouble(reader.ReadString());
				}
			}

			return match;
		}

		private void ParseMatchingTagList(XmlReader reader, ICollection<string> list)
		{
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "matching_tag_list")
					break;

				if (reader.NodeType != XmlNodeType.Element) continue;

				// Each matching_tag's text is added as a string, duplicates included.
				if (reader.Name == "matching_tag")
				{
					list.Add(reader.ReadString());
				}
			}
		}

		/// <summary>
		/// Returns 0 when the attribute is absent; a value that is present but not numeric makes
		/// Convert.ToInt32 throw.
		/// </summary>
		private int GetIonCount(XmlReader reader, string name)
		{
			var list = reader.GetAttribute(name);
			return list != null ? Convert.ToInt32(list) : 0;
		}
	}
}
