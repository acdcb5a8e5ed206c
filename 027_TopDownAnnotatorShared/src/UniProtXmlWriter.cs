/*
 * Serializes protein entries to a UniProt-style XML file. Each isoform becomes one entry element
 * holding a name and description, one feature element per annotated feature, and a sequence
 * element carrying its monoisotopic mass and an MD5 hex checksum. WriteEntries first fills two
 * lookup tables from an embedded ptmlist.txt resource and from the embedded modification provider,
 * then opens the file and calls WriteEntry for each protein. WriteEntry uses those tables, through
 * IsInPtmList and GetModificationName, to decide how a modified residue is written. Because the
 * tables are instance state, calling WriteEntry on a fresh instance finds them empty, and every
 * single-position ModifiedResidueMod feature is then skipped. GetXmlFeatureType turns feature enum
 * names into XML wording, and the CRC64 helpers compute a table-driven 64-bit checksum over ASCII
 * bytes.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml;
using TopDown.Biochemistry;
using TopDown.IO.UniProt;
using TopDown.Proteomics;

using TopDown.Annotator.Shared.ViewModels;
using TopDownProteomics.IO.Uniprot;
using TopDownProteomics.Proforma;
using System.Text.Json;
using System.IO;
using TopDownProteomics.Chemistry;
using TopDown.Search;
using UniProtModificationId = TopDownProteomics.IO.Uniprot.UniProtModificationId;
using TopDownProteomics.Digestion;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Security.AccessControl;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Keeps the two name tables between LoadModificationHash and WriteEntry. Loading only adds
    /// keys that are not already present, so one instance can write several files in a row without
    /// duplicate-key exceptions.
    /// </summary>
    public class UniProtXmlWriter
    {
        /// <summary>
        /// Maps ptmlist identifiers to PSI-MOD identifiers, and only for ptmlist rows that carry a
        /// PSI-MOD cross-reference. Membership in this table decides whether a modification is
        /// written as a plain modified residue with no accession.
        /// </summary>
        private readonly Dictionary<string, IModificationIdentifier> _ptmListhash = new Dictionary<string, IModificationIdentifier>();
        /// <summary>
        /// Wider lookup table: the same ptmlist identifiers plus the names of PSI-MOD and Unimod
        /// modifications from the embedded provider. It is used to name modifications that the
        /// ptmlist table does not know.
        /// </summary>
        private readonly Dictionary<string, IModificationIdentifier> _hash = new Dictionary<string, IModificationIdentifier>();

        /// <summary>
        /// Writes all entries into one document at xmlPath; XmlWriter.Create with a path creates
        /// the file or overwrites an existing one. The lookup tables are filled before the writer
        /// opens, so every entry sees the same completed tables.
        /// </summary>
        public void WriteEntries(IEnumerable<IProteinEntry> entries, string xmlPath, ICoreInformationProvider provider, bool ptmListOnly = false, bool leonidDescriptionHack = false)
        {

            // Must run before any WriteEntry call, otherwise modified residues cannot be resolved
            // to names and are left out.
            LoadModificationHash("PSI-MOD");
            // Tab indentation puts each nested element on its own line, which keeps the output
            // readable and diffable.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("\t");

            // Disposing the writer flushes and closes the file even when WriteEntry throws midway,
            // for example on a feature type that GetXmlFeatureType does not map.
            using (XmlWriter writer = XmlWriter.Create(xmlPath, settings))
            {
                // Create the root element
                writer.WriteStartElement("uniprot", "http://uniprot.org/uniprot");
                // Declares the xsi prefix on the root element so that the schemaLocation attribute
                // written next can use it.
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                // The value pairs a namespace with its schema location, separated by a space, as
                // schemaLocation expects.
                writer.WriteAttributeString("xsi", "schemaLocation", null, "http://uniprot.org/uniprot http://www.uniprot.org/support/docs/uniprot.xsd");

                foreach (var entry in entries)
                {
                    WriteEntry(writer, entry, provider, ptmListOnly, false);
                }
                // Closes the root element opened before the loop, after the last entry has been
                // written.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Emits one entry element per isoform. A protein with two isoforms therefore yields two
        /// entries that share the same accession, name and description, and a protein with no
        /// isoforms writes nothing. Identity comes from the parent entry, while features and
        /// sequence come from each isoform.
        /// </summary>
        public void WriteEntry(XmlWriter writer, IProteinEntry entry, ICoreInformationProvider provider, bool ptmListOnly = false, bool leonidDescriptionHack = false)
        {
            foreach (var isoform in entry.Isoforms)
            {
                // Create the entry element
                writer.WriteStartElement("entry");

                
                // Add the attributes
                DateTime date = DateTime.Now;
                // Both the created and modified attributes use the current local date in
                // yyyy-MM-dd form; the same string is reused on the sequence element below.
                string modified = date.ToString("yyyy-MM-dd");
                // Dataset and version are fixed values, so every entry is labelled the same way
                // whatever its source.
                writer.WriteAttributeString("dataset", "Swiss-Prot");
                writer.WriteAttributeString("created", modified);
                writer.WriteAttributeString("modified", modified);
                writer.WriteAttributeString("version", "1");

                // Add the accession element
                writer.WriteElementString("accession", entry.AccessionNumber);

                // Add the name element
                writer.WriteElementString("name", entry.AccessionNumber);

                // Add the protein element
                writer.WriteStartElement("protein");

                // Add the recommendedName element
                writer.WriteStartElement("recommendedName");

                // Add the fullName element
                writer.WriteElementString("fullName", entry.Description);

                // End the recommendedName and protein elements
                writer.WriteEndElement();
                // The first call closed recommendedName and this one closes protein; the number of
                // end calls must match the start calls above or later elements nest wrongly.
                writer.WriteEndElement();

                // Each feature is written in one of three shapes: a begin/end range, a modified
                // residue resolved through the lookup tables, or a single-position feature of any
                // other type.
                foreach (var comment in isoform.Features)
                {

                    // Any feature whose start and end differ is written as a range, whatever its
                    // type, so a ranged ModifiedResidueMod never reaches the modification lookup
                    // below. Indexes are zero-based in the model and one-based in the XML:
                    // StartIndex 9 and EndIndex 19 become begin 10 and end 20.
                    if (comment.StartIndex != comment.EndIndex)
                    {
                        writer.WriteStartElement("feature");
                        // Enum names are uppercased before lookup, so ModifiedResidueCustomMass
                        // becomes MODIFIEDRESIDUECUSTOMMASS. A type with no matching case throws
                        // ArgumentOutOfRangeException, which aborts the whole file.
                        string type = GetXmlFeatureType(comment.Type.ToString().ToUpper());
                        writer.WriteAttributeString("type", type);
                        // Attributes must be written before the begin child, because XmlWriter
                        // cannot add attributes to an element once its content has started.
                        if (comment.IsAlwaysPresent)
                        {
                            writer.WriteAttributeString("isAlwaysPresent", "True");
                        }
                        writer.WriteStartElement("begin");
                        writer.WriteAttributeString("position", Convert.ToString(comment.StartIndex + 1));
                        writer.WriteEndElement();
                        writer.WriteStartElement("end");
                        writer.WriteAttributeString("position", Convert.ToString(comment.EndIndex + 1));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        // Skips the single-position handling below so that the feature is not
                        // written twice.
                        continue;
                    }
                

                    // Reached only by features whose start and end indexes are equal, so a single
                    // position describes the whole location.
                    if (comment.Type == ProteinFeatureType.ModifiedResidueMod)
                    {
                        // Modifications found in the ptmlist are written by their ptmlist
                        // identifier with no accession attribute. Only PSI-MOD ids can match here,
                        // because that table holds no other set.
                        if (IsInPtmList(comment.ModificationSetId, comment.ModificationId))
                        {
                            // IsInPtmList has just found a matching pair using the same test on
                            // the same table, so this lookup returns a name in this branch.
                            string? name = GetModificationName(comment.ModificationSetId, comment.ModificationId, _ptmListhash);
                            if (name != null)
                            {
                                writer.WriteStartElement("feature");
                                writer.WriteAttributeString("type", "modified residue");
                                if (comment.IsAlwaysPresent)
                                {
                                    writer.WriteAttributeString("isAlwaysPresent", "True");
                                }
                                // The description carries the ptmlist identifier, the key of the
                                // matching table entry.
                                writer.WriteAttributeString("description", name);
                                writer.WriteStartElement("location");
                                writer.WriteStartElement("position");
                                writer.WriteAttributeString("position", Convert.ToString(comment.StartIndex + 1));
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                        }
                        else
                        {
                            // Falls back to the wider table. A modification whose set and id match
                            // nothing there produces no feature element at all, with no error.
                            string? name = GetModificationName(comment.ModificationSetId, comment.ModificationId, _hash);
                            if (name != null)
                            {
                                writer.WriteStartElement("feature");
                                // This type value differs from the one in the ptmlist branch, and
                                // only these features carry an accession attribute.
                                writer.WriteAttributeString("type", "modified residue acession");
                                if (comment.IsAlwaysPresent)
                                {
                                    writer.WriteAttributeString("isAlwaysPresent", "True");
                                }
                                writer.WriteAttributeString("description", name);
                                // PSI-MOD ids are zero-padded to five digits, so 123 becomes
                                // MOD:00123, while Unimod ids are written unpadded, as in
                                // UNIMOD:35. Only PSI-MOD and Unimod entries can get this far,
                                // because the wider table holds no other sets.
                                string accession = "MOD:" + comment.ModificationId.ToString("D5");
                                if (comment.ModificationSetId == "Unimod")
                                {
                                    accession = $"UNIMOD:{comment.ModificationId}";
                                }
                                writer.WriteAttributeString("accession", accession);
                                writer.WriteStartElement("location");
                                writer.WriteStartElement("position");
                                writer.WriteAttributeString("position", Convert.ToString(comment.StartIndex + 1));
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                        }
                       
                    }
                    else
                    {
                        // All remaining single-position features, including custom-mass and
                        // custom-formula residues, share this location layout.
                        writer.WriteStartElement("feature");
                        string type = GetXmlFeatureType(comment.Type.ToString().ToUpper());
                        writer.WriteAttributeString("type", type);
                        if (comment.IsAlwaysPresent)
                        {
                            writer.WriteAttributeString("isAlwaysPresent", "True");
                        }
                        // The test uses the mapped text, so SEQUENCEVARIANT, VAR_SEQ and
                        // MONOMERSUBSTITUTION all arrive here.
                        if (type == "sequence variant")
                        {
                            writer.WriteAttributeString("description", comment.Description);
                            // The original is the single residue at StartIndex; for index 4 of
                            // MAGTKL it is K. An index past the end of the sequence throws
                            // IndexOutOfRangeException.
                            writer.WriteElementString("original", isoform.Sequence[comment.StartIndex].ToString());
                            writer.WriteElementString("variation", comment.ReplacementSequence);
                        }

                        else if(comment.Type == ProteinFeatureType.ModifiedResidueCustomMass)
                        {
                            // For custom mass and formula residues the two fields swap roles:
                            // ReplacementSequence supplies the description text, and Description
                            // becomes the id attribute.
                            writer.WriteAttributeString("description", comment.ReplacementSequence);
                            writer.WriteAttributeString("id", comment.Description);
                        }

                        else if (comment.Type == ProteinFeatureType.ModifiedResidueCustomFormula)
                        {
                            // Same field mapping as the custom mass case above.
                            writer.WriteAttributeString("description", comment.ReplacementSequence);
                            writer.WriteAttributeString("id", comment.Description);
                        }

                        // A single position element is used because start equals end for every
                        // feature in this branch.
                        writer.WriteStartElement("location");
                        writer.WriteStartElement("position");
                        writer.WriteAttributeString("position", Convert.ToString(comment.StartIndex + 1));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }

                // Add the sequence element
                writer.WriteStartElement("sequence");
                writer.WriteAttributeString("length", Convert.ToString(isoform.Sequence.Length));
                // The mass covers residues 1 through Length (GetSequenceMass converts these to
                // zero-based indexes) plus one water. The cast then truncates toward zero, so
                // 11990.7 is written as 11990.
                int mass = (int)GetSequenceMass(isoform.Sequence, 1, isoform.Sequence.Length, MassType.Monoisotopic, provider);
                writer.WriteAttributeString("mass", Convert.ToString(mass));

                var asciiSums = System.Text.Encoding.ASCII.GetBytes(isoform.Sequence);
                int checksumOutput = 0;
                foreach (var asciiValue in asciiSums)
                {
                    checksumOutput += asciiValue;
                }
                checksumOutput &= 255;

                GetFileHash(isoform.Sequence);




                    // Create an instance of the MD5 class
                    MD5 md5 = MD5.Create();

                    // Convert the string to a byte array
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(isoform.Sequence);

                    // Compute the hash
                    byte[] hash = md5.ComputeHash(bytes);

                    // Convert the hash to a string
                    StringBuilder hashString = new StringBuilder();
                    // Each hash byte becomes two lowercase hex digits, so the 16-byte MD5 digest
                    // yields a 32-character checksum string.
                    for (int i = 0; i < hash.Length; i++)
                    {
                        hashString.Append(hash[i].ToString("x2"));
                    }

                
                // All sequence attributes must be written before WriteString adds text content to
                // the element.
                writer.WriteAttributeString("checksum", hashString.ToString());
                writer.WriteAttributeString("modified", modified);
                writer.WriteAttributeString("version", "1");
                writer.WriteAttributeString("precursor", "true");
                // The sequence is written as a single text node with no line wrapping.
                writer.WriteString(isoform.Sequence);
                writer.WriteEndElement();

                // End the entry element
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Fills both lookup tables in two passes: first from the embedded ptmlist.txt resource,
        /// then from the embedded modification provider. On a duplicate key the earlier entry is
        /// kept, so a ptmlist identifier that equals a provider modification name keeps its ptmlist
        /// mapping. Keys are only ever added, never removed or replaced.
        /// </summary>
        public void LoadModificationHash(string modificationSetId)
        {

            using (Stream tdModificationStream = GetType().Assembly.GetManifestResourceStream("TopDown.Annotator.Shared.Resources.ptmlist.txt"))
            {

                UniprotPtmListParser parser = new UniprotPtmListParser();
                List<UniprotPostTranslationalModification> ptmCollection = parser.ParsePtmList(tdModificationStream).ToList();

                foreach(var ptm in ptmCollection)
                {
                    // Rows without a PSI-MOD cross-reference are skipped, so ptmlist modifications
                    // that lack a PSI-MOD reference never enter either table.
                    if(!string.IsNullOrEmpty(ptm.PsiMod))
                    {
                        // The ContainsKey guards keep repeated loads, and ptmlist rows that share
                        // an identifier, from throwing on Add.
                        if (!_ptmListhash.ContainsKey(ptm.Identifier))
                        {
                            IModificationIdentifier ptmItem = new ModificationIdentifier("PSI-MOD", ptm.GetPsiModInt());
                            _ptmListhash.Add(ptm.Identifier, ptmItem);
                        }
                        if (!_hash.ContainsKey(ptm.Identifier))
                        {
                            IModificationIdentifier ptmItem = new ModificationIdentifier("PSI-MOD", ptm.GetPsiModInt());
                            _hash.Add(ptm.Identifier, ptmItem);
                        }
                    }
                    
                }
            }

            // The second pass adds provider modifications keyed by name, only where that name is
            // not already present.
            IModificationProvider provider = InMemoryCoreInformationProvider.CreateFromEmbedded();
            foreach (IModification m in provider.GetModifications())
            {
                // Only PSI-MOD and Unimod modifications are kept and other sets are ignored, which
                // is why the accession formatting in WriteEntry needs only those two forms.
                if (m.ModificationSetId == "PSI-MOD")
                {
                    if (!_hash.ContainsKey(m.Name))
                    {
                        IModificationIdentifier item = new ModificationIdentifier("PSI-MOD", m.ModificationId);
                        _hash.Add(m.Name, item);
                    }
                }
                else if (m.ModificationSetId == "Unimod")
                {
                    if (!_hash.ContainsKey(m.Name))
                    {
                        IModificationIdentifier item = new ModificationIdentifier("Unimod", m.ModificationId);
                        _hash.Add(m.Name, item);
                    }
                }
            }
        }

        /// <summary>
        /// Reverse lookup by value: it scans every pair and returns the key of the first one whose
        /// set id and numeric id both match, or null when none does. The cost grows with table size
        /// on each call, and when several names share one id the first one met in enumeration is
        /// returned.
        /// </summary>
        public string GetModificationName(string modificationSetId, int id, Dictionary<string, IModificationIdentifier> hash)
        {
            foreach (KeyValuePair<string, IModificationIdentifier> item in hash)
            {
                if (item.Value.ModificationSetId == modificationSetId && item.Value.ModificationId == id)
                {
                    return item.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same scan as GetModificationName but only over the ptmlist table, and reports
        /// whether a match exists instead of its name.
        /// </summary>
        public bool IsInPtmList(string modificationSetId, int id)
        {
            foreach (KeyValuePair<string, IModificationIdentifier> item in _ptmListhash)
            {
                if (item.Value.ModificationSetId == modificationSetId && item.Value.ModificationId == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calculates the mass of a sequence of amino acids from start to end, including one water
        /// </summary>
        private double GetSequenceMass(string seq, int start, int end, MassType massType, ICoreInformationProvider provider)
        {
            // Starting from one water mass gives the mass of a peptide with free termini rather
            // than a bare sum of residue masses.
            double mass = provider.GetWaterMass(massType);
            // start is one-based and end is inclusive: start 1 and end 3 visit indexes 0, 1 and 2.
            for (int i = start - 1; i < end; i++)
            {
                char residueChar = seq[i];
                var residue = provider.GetResidue(residueChar);
                double residueMass = residue.GetMass(massType);
                mass += residueMass;

            }
            return mass;
        }

        #region from TopDown.IO.UniProt.UniProtFastaWriter

        /// <summary>
        /// Gets the file hash for the input protein sequence.
        /// </summary>
        /// <param name="sequence">The protein sequence to get the hash for</param>
        /// <returns>The CRC64 hash of the input sequence</returns>
        public static ulong GetFileHash(string sequence)
        {
            // Encoding.ASCII replaces non-ASCII characters with a question mark before hashing, so
            // such sequences can collide.
            return Get_CRC64(System.Text.Encoding.ASCII.GetBytes(sequence));
        }

        /// <summary>
        /// Table-driven CRC over bytes, most significant byte first. The register starts as all
        /// ones; for each byte, the byte is XORed with the top 8 register bits to pick a table
        /// entry, and that entry is XORed into the register shifted left by 8. The result is
        /// inverted at the end. An empty array returns 0, because all ones XORed with all ones is
        /// zero.
        /// </summary>
        public static ulong Get_CRC64(byte[] Data)
        {
            ulong crc = ulong.MaxValue;
            for (int i = 0; i < Data.Length; i++)
            {
                // The mask keeps the index within 0 to 255, so it always lands inside the
                // 256-entry table.
                uint idx = (uint)(((crc >> 56) ^ Data[i]) & 0xffu);
                crc = crc64_table[idx] ^ (crc << 8);
            }
            return crc ^ ulong.MaxValue;
        }

        /// <summary>
        /// Private function to get the XML feature type string from the
        /// UniProt text feature type
        /// </summary>
        /// <param name="UniProtTextFeatureType">The UniProt text feature type</param>
        /// <returns>The feature type string</returns>

        private string GetXmlFeatureType(string UniProtTextFeatureType)
        {
            // Maps uppercase enum names and UniProt text codes to XML feature wording. Several
            // codes collapse to one value: the endogenous cleavage spellings all yield signal
            // peptide, and MONOMERSUBSTITUTION yields sequence variant. Matching is
            // case-sensitive, and any value not listed throws ArgumentOutOfRangeException naming
            // featureType.
            switch (UniProtTextFeatureType)
            {
                case "ACT_SITE":
                   return "active site";
                case "BINDING":
                    return "binding site";
                case "CA_BIND":
                    return "calcium-binding region";
                case "CHAIN":
                case "Chain":
                    return "chain";
                case "COILED":
                    return "coiled-coil region";
                case "COMPBIAS":
                    return "compositionally biased region";
                case "CONFLICT":
                    return "sequence conflict";
                case "CROSSLNK":
                    return "cross-link";
                case "MODIFIEDRESIDUECUSTOMMASS":
                    return "modified residue custom mass";
                case "MODIFIEDRESIDUECUSTOMFORMULA":
                    return "modified residue custom formula";
                case "MODIFIEDRESIDUENOTINUNIPROTPTMLIST":
                    return "modified residue not in uniprot ptmlist";
                case "DISULFID":
                case "DISULFIDEBOND":
                case "DisulfideBond":
                    return "disulfide bond";
                case "DNA_BIND":
                    return "DNA-binding region";
                case "DOMAIN":
                    return "domain";
                case "HELIX":
                    return "helix";
                case "INIT_MET":
                    return "initiator methionine";
                case "LIPID":
                    return "lipid moiety-binding region";
                case "METAL":
                    return "metal ion-binding site";
                case "MOD_RES":
                case "ModifiedResidue":
                case "MODIFIEDRESIDUE":
                    return "modified residue";
                case "MUTAGEN":
                    return "mutagenesis site";
                case "NON_CONS":
                    return "non-consecutive residues";
                case "NON_STD":
                    return "non-standard amino acid";
                case "NON_TER":
                    return "non-terminal residue";
                case "NP_BIND":
                    return "nucleotide phosphate-binding region";
                case "PEPTIDE":
                case "Peptide":
                    return "peptide";
                case "PROPEP":
                case "Propep":
                    return "propeptide";
                case "REGION":
                    return "region of interest";
                case "REPEAT":
                    return "repeat";
                case "SIGNAL":
                case "Signal":
                case "endogenous cleavage":
                case "ENDOGENOUS CLEAVAGE":
                case "endogenouscleavage":
                case "ENDOGENOUSCLEAVAGE":
                    return "signal peptide";
                case "SITE":
                    return "site";
                case "STRAND":
                    return "strand";
                case "TOPO_DOM":
                    return "topological domain";
                case "TRANSIT":
                case "Transit":
                    return "transit peptide";
                case "TRANSMEM":
                    return "transmembrane region";
                case "TURN":
                    return "turn";
                case "UNSURE":
                    return "unsure residue";
                case "VAR_SEQ":
                case "SEQUENCEVARIANT":
                    return "sequence variant";
                case "MONOMERSUBSTITUTION":
                    return "sequence variant";
                case "ZN_FING":
                    return "zinc finger region";
                case "UNKNOWN":
                    return "UNKNOWN";
                default:
                    throw new ArgumentOutOfRangeException("featureType");
            }
        }
        #endregion

        #region From UniProtFastaConstants
        /// <summary>
        /// Holds 256 precomputed values indexed by one byte in Get_CRC64. The checksum depends on
        /// every entry, so the values must stay exactly as they are.
        /// </summary>
        private static readonly ulong[] crc64_table = new ulong[] {
            0UL, 4823603603198064275UL, 9647207206396128550UL, 14344283933443513269UL, 5274672035359026399UL, 847670339082705484UL, 14759040976900489721UL, 10241823793177474922UL,
            10549344070718052798UL, 15030250704074698541UL, 1695340678165410968UL, 6158653484774949387UL, 15804726273676621153UL, 11071337880091427826UL, 6824194888265062471UL, 2036903512645398228UL,
            7367177604490692079UL, 2651944067726553980UL, 16419204125234161865UL, 11613757334439845466UL, 3390681356330821936UL, 7926053118503640995UL, 12317306969549898774UL, 16726154088988619397UL,
            17607865585094646865UL, 13162708473643690690UL, 8194994013375312247UL, 3695931686473304036UL, 13648389776530124942UL, 18417527692557321757UL, 4073807025290796456UL, 8825348881154370363UL,
            14734355208981384158UL, 10271039580541631821UL, 5303888135453107960UL, 822984195088142443UL, 9604374506261047041UL, 14391664176758772114UL, 47380625301539367UL, 4780770595170139316UL,
            6781362712661643872UL, 2084283301222999283UL, 15852106237007281990UL, 11028505464239851989UL, 1670654249350217407UL, 6187869865390245932UL, 10578560694269006745UL, 15005564104267687178UL,
            12269926345859042865UL, 16768987096479742114UL, 3433514057002836759UL, 7878672873577829764UL, 16389988026750624494UL, 11638443477897467005UL, 7391863372946608072UL, 2622728278751721819UL,
            4044590402276644751UL, 8850035479350698268UL, 13673076206955870889UL, 18388311311405091898UL, 8147614050581592912UL, 3738764100714335683UL, 17650697762308740726UL, 13115328684529279205UL,
            15709965168302367023UL, 11021966344253216700UL, 6909860770376862729UL, 2095335087373712026UL, 10607776270906215920UL, 15115916238825782115UL, 1645968390176284886UL, 6063892853452478021UL,
            5216239979862816913UL, 762004938812542466UL, 14808413130408695223UL, 10336584279807992612UL, 94761250603078734UL, 4872975272980325085UL, 9561541190340278632UL, 14285852213486374907UL,
            13562725425323287744UL, 18359094313119879763UL, 4168566602445998566UL, 8874722219015798645UL, 17657238303940757535UL, 13257468400305012364UL, 8136561383943382329UL, 3610266854770152362UL,
            3341308498700434814UL, 7831293060043656173UL, 12375739730780491864UL, 16811819059476047563UL, 7452841817450123681UL, 2710377314828461874UL, 16324444680414493831UL, 11564384134825822740UL,
            1621282580641819377UL, 6093108618008534114UL, 10636992411005044695UL, 15091230119249932612UL, 6867028114005673518UL, 2142715359940571325UL, 15757345747155659528UL, 10979133309658045851UL,
            9518708972583580495UL, 14333231979791697372UL, 142141253402664553UL, 4830142882085382394UL, 14783726745893216144UL, 10365800689136969987UL, 5245456557503443638UL, 737318311902463013UL,
            8089180804553289502UL, 3653099890976004493UL, 17700070958701396536UL, 13210088128275084459UL, 4139350461810230209UL, 8899408340202190162UL, 13587411233247080167UL, 18329878549100632180UL,
            16295228101163185824UL, 11589070762272702515UL, 7477528201428671366UL, 2681160907110034709UL, 12328359726370364031UL, 16854651450907929836UL, 3384140715920324441UL, 7783913295349006794UL,
            17796789492404876493UL, 12973186262895182430UL, 8294265019745835499UL, 3597188614796881784UL, 13819721540753725458UL, 18246723593521770113UL, 4190670174747424052UL, 8707887697765516199UL,
            7249714899603402099UL, 2768808468102880224UL, 16248400991498780757UL, 11785088403942012614UL, 3291936780352569772UL, 8025325358597240639UL, 12127785706904956042UL, 16915077318774037017UL,
            10432479959725633826UL, 15147713122803500977UL, 1524009877625084932UL, 6329456346323069591UL, 15705454305770282493UL, 11170082187107838830UL, 6635271944638132443UL, 2226424485906433608UL,
            189522501206157468UL, 4634679410803088911UL, 9745950545960650170UL, 14245012653811987241UL, 5445476407655580739UL, 676338306971005648UL, 14876502445374089573UL, 10124960353263198198UL,
            4215391513593610003UL, 8678706776937023872UL, 13790540925671641653UL, 18271444552530207910UL, 8337133204891997132UL, 3549843186494580063UL, 17749444438031597290UL, 13016054137459951737UL,
            12170653315997410989UL, 16867732534171963454UL, 3244592164593781643UL, 8068192726900473112UL, 16273122767886764658UL, 11755906975779290337UL, 7220533709540304724UL, 2793530071884239303UL,
            6682616997400869628UL, 2183556611878603887UL, 15662586120087312346UL, 11217427617020813641UL, 1553190491096487459UL, 6304735387851432112UL, 10407758620342516485UL, 15176894045242543510UL,
            14905683634900247362UL, 10100238751092381137UL, 5420754629656923748UL, 705519735670536439UL, 9793295161182637981UL, 14202145287119436046UL, 146654890503152315UL, 4682024195942093864UL,
            3242565161283638754UL, 7930564333232481137UL, 12186217236017068228UL, 17000743249723264599UL, 7335380351123765565UL, 2827240748300537774UL, 16153640314560107547UL, 11735716164790313608UL,
            13734056228011347036UL, 18188291445129067215UL, 4285430719881142650UL, 8757259798139230185UL, 17846161249714921603UL, 13067947420601767440UL, 8235833358291897765UL, 3511522545606540086UL,
            5387043107155988493UL, 590673871457609374UL, 14925875833148783915UL, 10219719885873843128UL, 284282506805329106UL, 4684052045342640705UL, 9660285764170764788UL, 14186579979835500391UL,
            15610694155489642931UL, 11120709418076880672UL, 6720936860919424149UL, 2284857304564388358UL, 10490913115006887276UL, 15233377424362361855UL, 1474636623804926026UL, 6234696958930763481UL,
            16178361609106579004UL, 11706535215248140463UL, 7306199781952008986UL, 2851961734412043657UL, 12229085463316509411UL, 16953397843693241456UL, 3195220067441434565UL, 7973432182840617302UL,
            8278700923620460418UL, 3464177731752866065UL, 17798816680404380324UL, 13110814815472245815UL, 4310152537884486493UL, 8728078392784608718UL, 13704874997943502459UL, 18213013024491712744UL,
            9707630858549910483UL, 14143712128616820032UL, 241414281116563189UL, 4731397450835853414UL, 14955056402857342732UL, 10194998898151653791UL, 5362321814220069418UL, 619854820462849209UL,
            1503817855483314797UL, 6209975379031176446UL, 10466191297540353867UL, 15262558828106308056UL, 6768281431840648882UL, 2241989909157107745UL, 15567826590698013588UL, 11168054230320002311UL
        };
        #endregion
    }
}
