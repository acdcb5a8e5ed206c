/*
 * Reads UniProt XML lazily, from a file path or an in-memory string, and turns each entry element
 * into a UniProtEntry; it also tallies summaries over the parsed entries. Parse and ParseText
 * build readers with the same settings and hand them to ParseAux. ParseAux streams the document
 * and loads only one entry element at a time into an XElement, which CreateEntry maps to objects
 * with the help of CreateIsoform and CreateFeature. Every element lookup goes through Child and
 * Children, which compare local names only and accept a null parent. The summary methods run that
 * same enumeration to the end, so they open and close the source within the call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace TopDown.IO.UniProt
{
    /// <summary>
    /// Protein database reader for UniProt XML files and text. Entries are read one at a time, so
    /// a file stays open until enumeration ends; element names are matched without their namespace.
    /// </summary>
    public class UniProtXmlParser : IProteinEntryFileParser<UniProtEntry>
    {
        public IEnumerable<UniProtEntry> Parse(string path)
        {
            // Because this is an iterator, the reader is created on the first MoveNext rather than
            // when Parse is called, so a missing file fails during enumeration. The reader is
            // disposed when the foreach ends or the enumerator is disposed.
            using (var reader = XmlReader.Create(path, CreateSettings()))
            {
                foreach (var entry in ParseAux(reader))
                {
                    yield return entry;
                }
            }
        }

        public IEnumerable<UniProtEntry> ParseText(string text)
        {
            // StringReader feeds the text through the same lazy path as a file, with the same
            // settings.
            using (var reader = XmlReader.Create(new StringReader(text), CreateSettings()))
            {
                foreach (var entry in ParseAux(reader))
                {
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Counts entries, single-residue variants and disulfide bonds, and collects the names of
        /// the modified residues.
        /// </summary>
        public IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default)
        {
            return GetSummaryAux(Parse(path), token);
        }

        public IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default)
        {
            return GetSummaryAux(ParseText(text), token);
        }

        private static IProteinDatabaseSummary GetSummaryAux(IEnumerable<UniProtEntry> entries, CancellationToken token)
        {
            int total = 0;
            int snps = 0;
            int disulfides = 0;
            // The ordinal SortedSet drops duplicate descriptions and orders them by character
            // code, so a modification named on many residues is listed once and the returned list
            // comes out sorted.
            var modifications = new SortedSet<string>(StringComparer.Ordinal);

            foreach (var entry in entries)
            {
                // Cancellation is checked once per entry, so it takes effect between entries and
                // never partway through one entry's features.
                token.ThrowIfCancellationRequested();
                total++;

                foreach (var feature in entry.Features)
                {
                    switch (feature.Type)
                    {
                        case UniprotFeatureType.ModRes:
                            // A modified-residue feature with no description adds nothing.
                            if (!string.IsNullOrEmpty(feature.Description))
                            {
                                modifications.Add(feature.Description);
                            }
                            break;
                        case UniprotFeatureType.DisulfId:
                            // Each disulfide bond feature counts once, whatever its positions.
                            disulfides++;
                            break;
                        case UniprotFeatureType.Variant:
                            // Only a one-residue replacement counts: original "A" with variation
                            // "V" counts; "AB" to "C" does not, and neither does a deletion (empty
                            // variation) or a missing element (null?.Length is null, not 1).
                            if (feature.Original?.Length == 1 && feature.Variation?.Length == 1)
                            {
                                snps++;
                            }
                            break;
                    }
                }
            }

            return new ProteinDatabaseSummary(total, modifications.ToList(), snps, disulfides);
        }

        private static XmlReaderSettings CreateSettings()
        {
            // Ignoring the DTD skips a DOCTYPE instead of throwing on it. IgnoreWhitespace keeps
            // whitespace between elements from showing up as nodes in the loop.
            return new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Ignore };
        }

        private static IEnumerable<UniProtEntry> ParseAux(XmlReader reader)
        {
            // Skips the XML declaration so the loop starts on the root element.
            reader.MoveToContent();

            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "entry")
                {
                    // ReadFrom consumes the whole entry and leaves the reader on the node after
                    // its end tag. That is why this branch does not call Read: an extra Read would
                    // skip the next sibling, which could be the next entry.
                    var element = (XElement)XNode.ReadFrom(reader);
                    yield return CreateEntry(element);
                }
                else
                {
                    // Read steps into child elements, so entry elements are found at any depth
                    // below the root, not only as direct children.
                    reader.Read();
                }
            }
        }

        private static UniProtEntry CreateEntry(XElement element)
        {
            // Id is the text of the first name child. Reviewed is true only when the dataset
            // attribute is "Swiss-Prot" in any case; a missing attribute casts to null and gives
            // false. Accessions are trimmed and kept in document order.
            var entry = new UniProtEntry
            {
                Id = Child(element, "name")?.Value,
                Reviewed = string.Equals((string)element.Attribute("dataset"), "Swiss-Prot", StringComparison.OrdinalIgnoreCase),
                AccessionNumbers = Children(element, "accession").Select(x => x.Value.Trim()).ToList()
            };

            // Child accepts a null parent, so an entry without a protein element simply has no
            // recommended name.
            var recommendedName = Child(Child(element, "protein"), "recommendedName");
            if (recommendedName != null)
            {
                entry.RecommendedName = new UniProtName
                {
                    Full = Child(recommendedName, "fullName")?.Value,
                    Short = Child(recommendedName, "shortName")?.Value
                };
            }

            foreach (var gene in Children(element, "gene"))
            {
                // Each gene element becomes one gene holding all its names, each with its type
                // attribute (null when absent); Short is never set here.
                entry.Genes.Add(new UniProtXmlGene
                {
                    Names = Children(gene, "name").Select(x => new UniProtName { Full = x.Value, Type = (string)x.Attribute("type") }).ToList()
                });
            }

            // Only the first organism dbReference whose type is exactly "NCBI Taxonomy" is used.
            var taxon = Children(Child(element, "organism"), "dbReference").FirstOrDefault(x => (string)x.Attribute("type") == "NCBI Taxonomy");
            // A missing or non-integer id leaves TaxonId unchanged.
            if (taxon != null && int.TryParse((string)taxon.Attribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int taxonId))
            {
                entry.TaxonId = taxonId;
            }

            foreach (var comment in Children(element, "comment"))
            {
                string type = (string)comment.Attribute("type");
                // Every comment is recorded whatever its type; its Text is null when it has no
                // text child.
                entry.Comments.Add(new UniProtComment { Type = type, Text = Child(comment, "text")?.Value });

                // Isoforms are taken only from comments of the exact type "alternative products".
                if (type == "alternative products")
                {
                    foreach (var isoform in Children(comment, "isoform"))
                    {
                        entry.Isoforms.Add(CreateIsoform(isoform));
                    }
                }
            }

            foreach (var feature in Children(element, "feature"))
            {
                entry.Features.Add(CreateFeature(feature));
            }

            var sequence = Child(element, "sequence");
            if (sequence != null)
            {
                // Whitespace is removed from anywhere in the sequence text, so "MKT LL\n" becomes
                // "MKTLL".
                entry.Sequence = new string(sequence.Value.Where(c => !char.IsWhiteSpace(c)).ToArray());
                // The result of TryParse is ignored: a missing or non-integer mass attribute
                // leaves mass at 0, so SequenceMass becomes 0.
                int.TryParse((string)sequence.Attribute("mass"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int mass);
                entry.SequenceMass = mass;
            }

            return entry;
        }

        private static UniProtIsoform CreateIsoform(XElement element)
        {
            var sequence = Child(element, "sequence");
            var isoform = new UniProtIsoform
            {
                Id = Children(element, "id").FirstOrDefault()?.Value,
                Name = Children(element, "name").FirstOrDefault()?.Value,
                Note = Child(element, "text")?.Value,
                Sequence = sequence == null ? null : new UniProtIsoformSequence { Type = (string)sequence.Attribute("type"), Ref = (string)sequence.Attribute("ref") }
            };

            // Only a described isoform refers to the splice features that build it.
            if (isoform.Sequence?.Type == "described" && !string.IsNullOrEmpty(isoform.Sequence.Ref))
            {
                // The ref is split on spaces and commas with empty pieces dropped, so "VSP_1,
                // VSP_2" gives two ids. Any other isoform keeps the empty list that UniProtIsoform
                // starts with.
                isoform.FeatureIds = isoform.Sequence.Ref.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            return isoform;
        }

        private static UniProtFeature CreateFeature(XElement element)
        {
            // A description attribute takes precedence; the text of a description child element is
            // used only when the attribute is absent.
            var feature = new UniProtFeature
            {
                Type = GetFeatureType((string)element.Attribute("type")),
                Id = (string)element.Attribute("id"),
                Description = (string)element.Attribute("description") ?? Child(element, "description")?.Value,
                Original = Child(element, "original")?.Value,
                Variation = Child(element, "variation")?.Value
            };

            // A described splice or variant feature without a variation removes the residues.
            if ((feature.Type == UniprotFeatureType.VarSeq || feature.Type == UniprotFeatureType.Variant) && feature.Variation == null && Child(element, "original") == null
                && feature.Description != null && feature.Description.StartsWith("Missing", StringComparison.OrdinalIgnoreCase))
            {
                // An empty string marks a deletion, which differs from null (no variation given).
                // For example, a splice feature with no original or variation elements and
                // description "Missing in isoform 2" gets Variation "".
                feature.Variation = string.Empty;
            }

            // Positions sit in a location element; a feature written without one carries them
            // directly.
            var location = Child(element, "location") ?? element;
            // A position element marks a single residue, so its value becomes both ends.
            var position = Child(location, "position");
            if (position != null)
            {
                feature.StartPosition = feature.EndPosition = GetPosition(position);
            }
            else
            {
                // A missing begin or end, or one without a position attribute, yields 0 through
                // GetPosition.
                feature.StartPosition = GetPosition(Child(location, "begin"));
                feature.EndPosition = GetPosition(Child(location, "end"));
            }

            return feature;
        }

        /// <summary>
        /// A position of unknown status (no position attribute) reads as 0.
        /// </summary>
        private static int GetPosition(XElement element)
        {
            // If the element is null, or has no position attribute, the cast gives null and
            // TryParse fails, leaving 0. The same happens with text that is not an integer.
            int.TryParse((string)element?.Attribute("position"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int position);
            return position;
        }

        private static UniprotFeatureType GetFeatureType(string type)
        {
            // Matching is exact and case-sensitive. Any other name becomes Unknown, which
            // GetSummaryAux does not count.
            switch (type)
            {
                case "active site": return UniprotFeatureType.ActSite;
                case "binding site": return UniprotFeatureType.Binding;
                case "calcium-binding region": return UniprotFeatureType.CaBind;
                case "glycosylation site": return UniprotFeatureType.Carbohyd;
                case "chain": return UniprotFeatureType.Chain;
                case "coiled-coil region": return UniprotFeatureType.Coiled;
                case "compositionally biased region": return UniprotFeatureType.CompBias;
                case "sequence conflict": return UniprotFeatureType.Conflict;
                case "cross-link": return UniprotFeatureType.CrossLnk;
                case "disulfide bond": return UniprotFeatureType.DisulfId;
                case "DNA-binding region": return UniprotFeatureType.DnaBind;
                case "domain": return UniprotFeatureType.Domain;
                case "helix": return UniprotFeatureType.Helix;
                case "initiator methionine": return UniprotFeatureType.InitMet;
                case "intramembrane region": return UniprotFeatureType.Intramem;
                case "lipid moiety-binding region": return UniprotFeatureType.Lipid;
                case "metal ion-binding site": return UniprotFeatureType.Metal;
                case "modified residue": return UniprotFeatureType.ModRes;
                case "short sequence motif": return UniprotFeatureType.Motif;
                case "mutagenesis site": return UniprotFeatureType.Mutagen;
                case "non-consecutive residues": return UniprotFeatureType.NonCons;
                case "non-standard amino acid": return UniprotFeatureType.NonStd;
                case "non-terminal residue": return UniprotFeatureType.NonTer;
                case "nucleotide phosphate-binding region": return UniprotFeatureType.NpBind;
                case "peptide": return UniprotFeatureType.Peptide;
                case "propeptide": return UniprotFeatureType.Propep;
                case "region of interest": return UniprotFeatureType.Region;
                case "repeat": return UniprotFeatureType.Repeat;
                case "signal peptide": return UniprotFeatureType.Signal;
                case "site": return UniprotFeatureType.Site;
                case "strand": return UniprotFeatureType.Strand;
                case "topological domain": return UniprotFeatureType.TopoDom;
                case "transit peptide": return UniprotFeatureType.Transit;
                case "transmembrane region": return UniprotFeatureType.Transmem;
                case "turn": return UniprotFeatureType.Turn;
                case "unsure residue": return UniprotFeatureType.Unsure;
                case "sequence variant": return UniprotFeatureType.Variant;
                case "splice variant": return UniprotFeatureType.VarSeq;
                case "zinc finger region": return UniprotFeatureType.ZnFing;
                default: return UniprotFeatureType.Unknown;
            }
        }

        private static XElement Child(XElement element, string localName)
        {
            // Only the local name is compared, so namespaced UniProt XML matches plain names. A
            // null parent returns null, which lets lookups be chained without checks.
            return element?.Elements().FirstOrDefault(x => x.Name.LocalName == localName);
        }

        private static IEnumerable<XElement> Children(XElement element, string localName)
        {
            // A null parent yields an empty sequence, so Select, FirstOrDefault and foreach over
            // the result need no null checks.
            return element == null ? Enumerable.Empty<XElement>() : element.Elements().Where(x => x.Name.LocalName == localName);
        }
    }
}
