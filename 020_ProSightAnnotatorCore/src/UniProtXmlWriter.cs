/*
 * Serializes protein entries into a UniProt-style XML file, writing one entry element per isoform
 * with its features and a sequence block. WriteEntries first fills two lookup dictionaries from an
 * embedded ptmlist resource and the embedded core information provider. It then opens the writer
 * and hands each entry to WriteEntry. WriteEntry reads those dictionaries to turn a feature's
 * modification set and id back into a name, so calling it without LoadModificationHash having run
 * leaves modified residues unnamed and therefore unwritten. GetXmlFeatureType maps feature type
 * names to XML wording, sequence mass comes from the provider's residue and water masses, and the
 * sequence checksum is an MD5 hex string.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using TopDown.Proteomics;
using TopDown.Biochemistry;
using TopDownProteomics.Chemistry;
using System.Security.Cryptography;
using TopDown;
using System.IO;

#endregion

namespace ProSightAnnotator.Core;

public class UniProtXmlWriter
{
    /// <summary>
    /// Maps ptmlist identifiers to PSI-MOD ids, filled only from ptmlist records that carry a
    /// PSI-MOD cross-reference. Whether a modified residue's set and id appear here decides which
    /// branch WriteEntry takes for it.
    /// </summary>
    private readonly Dictionary<string, IModificationIdentifier> _ptmListhash = new();
    /// <summary>
    /// Maps names to identifiers from both the ptmlist (added first) and the provider's PSI-MOD and
    /// Unimod modifications. Every add is guarded by ContainsKey, so the first value loaded for a
    /// name wins and later duplicates are dropped.
    /// </summary>
    private readonly Dictionary<string, IModificationIdentifier> _hash = new();

    /// <summary>
    /// Writes a complete document: it loads the modification lookups, creates a tab-indented writer
    /// at xmlPath, writes the uniprot root, streams every entry through WriteEntry and closes the
    /// root. The using declaration disposes the writer when the method ends, which flushes the
    /// output. An exception from WriteEntry, such as one for an unmapped feature type, stops the
    /// loop after earlier entries have already been written.
    /// </summary>
    public void WriteEntries(IEnumerable<IProteinEntry> entries, string xmlPath, ICoreInformationProvider provider, bool ptmListOnly = false, bool zalmerixDescriptionHack = false)
    {

        // Must run before the entry loop, because the feature loop only finds modification names
        // in the dictionaries filled here. Repeated calls on the same instance do not throw, since
        // every add is guarded.
        LoadModificationHash("PSI-MOD");
        var writerSettings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "\t"
        };

        //Create and Open XmlWriter
        using XmlWriter writer = XmlWriter.Create(xmlPath, writerSettings);
        // The root element's namespace argument is the UniProt namespace, and the xsi prefix is
        // declared below with the XML Schema instance URI.
        writer.WriteStartElement("uniprot", "http://uniprot.org/uniprot");
        writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
        // schemaLocation pairs the UniProt namespace with the location of its schema, separated by
        // a space.
        writer.WriteAttributeString("xsi", "schemaLocation", null, "http://uniprot.org/uniprot http://www.uniprot.org/support/docs/uniprot.xsd");

        // One entry can produce several entry elements, one for each of its isoforms.
        foreach (var entry in entries)
        {
            // Only ptmListOnly is passed through. zalmerixDescriptionHack is dropped at this point.
            WriteEntry(writer, entry, provider, ptmListOnly);
        }
        // Closes the uniprot root after all entries have been written.
        writer.WriteEndElement();
    }

    /// <summary>
    /// Emits one entry element per isoform in entry.Isoforms, so an entry with no isoforms writes
    /// nothing. Every element repeats the entry's accession, name and description, and only the
    /// features and sequence come from the isoform. Modified residues appear only if the
    /// modification dictionaries have been loaded beforehand.
    /// </summary>
    public void WriteEntry(XmlWriter writer, IProteinEntry entry, ICoreInformationProvider provider, bool ptmListOnly = false, bool zalmerixDescriptionHack = false)
    {

        foreach (var proteinIsoform in entry.Isoforms)
        {
            writer.WriteStartElement("entry");
            // The date is read once per isoform and reused for the entry's created and modified
            // attributes and for the sequence's modified attribute, so all three match within one
            // element.
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            // Dataset, version and the date attributes are fixed values, not data taken from the
            // entry.
            writer.WriteAttributeString("dataset", "Swiss-Prot");

            writer.WriteAttributeString("created", date);
            writer.WriteAttributeString("modified", date);
            writer.WriteAttributeString("version", "1");


            // Write accession (just use what the identifier is now)
            writer.WriteElementString("accession", entry.AccessionNumber);

            // Write protein name (just use what the identifier is now)
            writer.WriteElementString("name", entry.AccessionNumber);

            // Write protein (full name)
            writer.WriteStartElement("protein");
            // fullName is nested in protein/recommendedName, and the two end calls close
            // recommendedName and then protein.
            writer.WriteStartElement("recommendedName");
            writer.WriteElementString("fullName", entry.Description);
            writer.WriteEndElement();
            writer.WriteEndElement();


            foreach (var proteinFeature in proteinIsoform.Features)
            {
                ProteinFeatureType featureType;
                string xmlFeatureType;

                // Features are written in the isoform's order. A feature whose start and end
                // indices differ becomes a begin/end range. Equal indices mark a single-residue
                // point feature, which is handled in the else branch.
                if (proteinFeature.StartIndex != proteinFeature.EndIndex)
                {
                    writer.WriteStartElement("feature");

                    featureType = proteinFeature.Type;
                    // The enum name is upper-cased before lookup: ModifiedResidue becomes
                    // MODIFIEDRESIDUE and maps to modified residue. A type with no matching case
                    // throws ArgumentOutOfRangeException and stops the write.
                    xmlFeatureType = GetXmlFeatureType(featureType.ToString().ToUpper());
                    writer.WriteAttributeString("type", xmlFeatureType);
                    // The attribute is written only when the flag is true, so a false flag leaves
                    // no attribute at all; the same rule applies to every feature kind below.
                    if (proteinFeature.IsAlwaysPresent)
                    {
                        writer.WriteAttributeString("isAlwaysPresent", "True");
                    }
                    // Write begin position (point feature region)
                    writer.WriteStartElement("begin");
                    // Indices are zero-based in the model and one-based in the XML: StartIndex 0
                    // and EndIndex 9 give begin 1 and end 10.
                    writer.WriteAttributeString("position", Convert.ToString(proteinFeature.StartIndex + 1));
                    writer.WriteEndElement();

                    // Write end position (point feature end region)
                    writer.WriteStartElement("end");
                    writer.WriteAttributeString("position", Convert.ToString(proteinFeature.EndIndex + 1));
                    writer.WriteEndElement();

                    // Closes the range feature. Here begin and end are direct children of feature,
                    // whereas point features below wrap a position inside location.
                    writer.WriteEndElement();
                }
                else
                {

                    // Write point feature
                    if (proteinFeature.Type == ProteinFeatureType.ModifiedResidue)
                    {
                        // Modified residues are split by source. An id present in the ptmlist
                        // dictionary is written as a plain modified residue named by its ptmlist
                        // identifier. Anything else falls through to the combined dictionary and
                        // also gets an accession attribute.
                        if (IsInPtmList(proteinFeature.ModificationSetId, proteinFeature.ModificationId))
                        {
                            // Searches only _ptmListhash, so the description is the ptmlist
                            // identifier registered for this PSI-MOD id.
                            var description = GetModificationName(proteinFeature.ModificationSetId, proteinFeature.ModificationId, _ptmListhash);

                            // When no name is found the feature is skipped entirely, and no
                            // element is written for it.
                            if (description != null)
                            {
                                writer.WriteStartElement("feature");
                                writer.WriteAttributeString("type", "modified residue");
                                if (proteinFeature.IsAlwaysPresent)
                                {
                                    writer.WriteAttributeString("isAlwaysPresent", "True");
                                }
                                writer.WriteAttributeString("description", description);

                                // A point location is location/position with one one-based
                                // position attribute. The three end calls close position, location
                                // and feature, in that order.
                                writer.WriteStartElement("location");
                                writer.WriteStartElement("position");
                                writer.WriteAttributeString("position", Convert.ToString(proteinFeature.StartIndex + 1));

                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();


                            }
                        }
                        else
                        {
                            // The ptmlist pairs were already ruled out by IsInPtmList, so a match
                            // here comes from the provider modifications loaded into _hash. A
                            // modification from a set other than PSI-MOD or Unimod finds no name
                            // and is not written.
                            var description = GetModificationName(proteinFeature.ModificationSetId, proteinFeature.ModificationId, _hash);

                            if (description != null)
                            {
                                writer.WriteStartElement("feature");
                                writer.WriteAttributeString("type", "modified residue acession");
                                if (proteinFeature.IsAlwaysPresent)
                                {
                                    writer.WriteAttributeString("isAlwaysPresent", "True");
                                }
                                writer.WriteAttributeString("description", description);

                                var accession = "MOD:";
                                // D5 zero-pads the id to five digits, so ModificationId 35 gives
                                // MOD:00035. This PSI-MOD form is the default and is replaced
                                // below for Unimod.
                                accession += proteinFeature.ModificationId.ToString("D5");

                                if (proteinFeature.ModificationSetId == "Unimod") //hacky way of quick unimod implementation--since PSM-MOD and UNIMOD have the same key and we want them to be unique
                                {
                                    // Unimod ids are not padded: id 35 gives UNIMOD:35.
                                    accession = $"UNIMOD:{proteinFeature.ModificationId}";
                                }

                                writer.WriteAttributeString("accession", accession);


                                writer.WriteStartElement("location");
                                writer.WriteStartElement("position");
                                writer.WriteAttributeString("position", Convert.ToString(proteinFeature.StartIndex + 1));

                                writer.WriteEndElement();
                                writer.WriteEndElement();
                                writer.WriteEndElement();

                            }
                        }
                    }
                    else
                    {
                        // Point features that are not modified residues get their mapped type,
                        // plus a description and children that depend on the type.
                        writer.WriteStartElement("feature");

                        featureType = proteinFeature.Type;

                        var typeString = GetXmlFeatureType(featureType.ToString().ToUpper());

                        writer.WriteAttributeString("type", typeString);
                        if (proteinFeature.IsAlwaysPresent)
                        {
                            writer.WriteAttributeString("isAlwaysPresent", "True");
                        }
                        // Both SEQUENCEVARIANT and MONOMERSUBSTITUTION map to sequence variant. A
                        // MonomerSubstitution point feature therefore also takes this branch and
                        // gets original and variation children.
                        if (typeString == "sequence variant")
                        {
                            writer.WriteAttributeString("description", proteinFeature.Description);

                            // original is the single residue at the zero-based StartIndex; for
                            // example, index 4 of MKTAYIAK is Y. StartIndex must lie inside
                            // Sequence, or the indexer throws.
                            writer.WriteElementString("original", proteinIsoform.Sequence[proteinFeature.StartIndex].ToString());
                            writer.WriteElementString("variation", proteinFeature.ReplacementSequence);
                        }
                        else if (proteinFeature.Type == ProteinFeatureType.MonomerSubstitution)
                        {
                            writer.WriteAttributeString("description", proteinFeature.ReplacementSequence);
                        }
                        else if (proteinFeature.Type == ProteinFeatureType.MonomerSubstitutionCustom)
                        {
                            // MonomerSubstitutionCustom maps to monomer substitution custom, so it
                            // reaches this branch and stores the replacement sequence in
                            // description rather than in a variation child.
                            writer.WriteAttributeString("description", proteinFeature.ReplacementSequence);
                        }
                        // Write position of incorrect residue
                        writer.WriteStartElement("location");
                        writer.WriteStartElement("position");
                        writer.WriteAttributeString("position", Convert.ToString(proteinFeature.StartIndex + 1));
                        writer.WriteEndElement();
                        writer.WriteEndElement();

                        // Closes the point feature after its location.
                        writer.WriteEndElement();
                    }
                }
            }

            // Write sequence element
            writer.WriteStartElement("sequence");
            // length counts the characters of the isoform sequence, so it matches the text written
            // inside this element.
            writer.WriteAttributeString("length", Convert.ToString(proteinIsoform.Sequence.Length));

            // Write sequence mass
            var calculatedMass = (int)GetSequenceMass(proteinIsoform.Sequence, 1, proteinIsoform.Sequence.Length, MassType.Monoisotopic, provider);
            // The mass covers the whole sequence (positions 1 through Length) as monoisotopic. The
            // int cast above truncates the fraction toward zero, so 11234.87 is written as 11234.
            writer.WriteAttributeString("mass", Convert.ToString(calculatedMass));

            // Write CRC
            var bytes = Encoding.ASCII.GetBytes(proteinIsoform.Sequence);
            var crcCheckSum = 0;


            foreach (var b in bytes)
            {
                crcCheckSum += b;
            }

            crcCheckSum = crcCheckSum & 0xFF;
            var fileHash = GetFileHash(proteinIsoform.Sequence);
            // The checksum attribute is an MD5 digest of the sequence's ASCII bytes. ASCII
            // encoding turns any non-ASCII character into '?' before hashing.
            var cs = MD5.Create();
            var md5Bytes = Encoding.ASCII.GetBytes(proteinIsoform.Sequence);
            var hash = cs.ComputeHash(md5Bytes);

            var sb = new StringBuilder();
            foreach (var t in hash)
            {
                // Each digest byte becomes two lowercase hex digits, so 0x0a becomes 0a and the
                // 16-byte digest gives a 32-character string.
                sb.Append(t.ToString("x2"));
            }

            writer.WriteAttributeString("checksum", sb.ToString());
            writer.WriteAttributeString("modified", date);
            writer.WriteAttributeString("version", "1");
            writer.WriteAttributeString("precursor", "true");


            // Write actual sequence
            writer.WriteString(proteinIsoform.Sequence);
            // Closes sequence after its text content. The following end call closes the entry
            // element opened at the top of the isoform loop.
            writer.WriteEndElement();

            //End entry element
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Fills both dictionaries in two passes: first ptmlist records from an embedded resource, then
    /// modifications from the embedded core information provider. Keys are names and values are set
    /// and id pairs. A duplicate name keeps its first value, so ptmlist identifiers take precedence
    /// over provider names.
    /// </summary>
    public void LoadModificationHash(string modificationSetId)
    {

        // The resource name must match the embedded resource exactly for a stream to be returned.
        // The stream is disposed once parsing ends.
        using (Stream stream = GetType().Assembly.GetManifestResourceStream("ProSightAnnotator.Core.Resources.ptmlist.txt"))
        {
            var retriver = new TopDown.IO.UniProt.UniprotPtmListParser();
            var ptms = retriver.ParsePtmList(stream);

            foreach (var ptm in ptms)
            {
                // Records without a PSI-MOD cross-reference are skipped, so every value in
                // _ptmListhash has the set PSI-MOD.
                if (!string.IsNullOrEmpty(ptm.PsiMod))
                {
                    if (!_ptmListhash.ContainsKey(ptm.Identifier))
                    {
                        // The same identifier is added to both dictionaries with equal values.
                        // _hash later receives provider names as well.
                        IModificationIdentifier modId = new ModificationIdentifier("PSI-MOD", ptm.GetPsiModInt());
                        _ptmListhash.Add(ptm.Identifier, modId);
                    }

                    if (!_hash.ContainsKey(ptm.Identifier))
                    {
                        IModificationIdentifier modId = new ModificationIdentifier("PSI-MOD", ptm.GetPsiModInt());
                        _hash.Add(ptm.Identifier, modId);
                    }
                }
            }

        }

        var provider = TopDown.InMemoryCoreInformationProvider.CreateFromEmbedded();

        var modifications = provider.GetModifications();

        foreach (var modification in modifications)
        {
            // Only PSI-MOD and Unimod modifications are indexed. Modifications from any other set
            // are left out, so WriteEntry finds no name for them.
            if (modification.ModificationSetId == "PSI-MOD")
            {
                // A name already present, whether from the ptmlist or from an earlier provider
                // record, keeps its first value.
                if (!_hash.ContainsKey(modification.Name))
                {
                    IModificationIdentifier modId = new ModificationIdentifier("PSI-MOD", modification.ModificationId);
                    _hash.Add(modification.Name, modId);
                }
            }
            else if (modification.ModificationSetId == "Unimod")
            {
                if (!_hash.ContainsKey(modification.Name))
                {
                    IModificationIdentifier modId = new ModificationIdentifier("Unimod", modification.ModificationId);
                    _hash.Add(modification.Name, modId);
                }
            }
        }
    }

    /// <summary>
    /// Reverse lookup by value: scans every pair and returns the key of the first one whose set and
    /// id both match, or null when none does. Each call costs time linear in the dictionary size.
    /// When several names share one set and id, the result is whichever name the enumeration
    /// reaches first. The set comparison is ordinal and case-sensitive, so Unimod and UNIMOD
    /// differ.
    /// </summary>
    public string GetModificationName(string modificationSetId, int id, Dictionary<string, IModificationIdentifier> hash)
    {
        foreach (var keyValuePair in hash)
        {
            if (keyValuePair.Value.ModificationSetId == modificationSetId &&
                keyValuePair.Value.ModificationId == id)
            {
                return keyValuePair.Key;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs the same linear scan as GetModificationName, but only over _ptmListhash, and reports
    /// whether any pair matches. That dictionary holds only PSI-MOD values, so an id from any other
    /// set returns false.
    /// </summary>
    public bool IsInPtmList(string modificationSetId, int id)
    {
        foreach (var keyValuePair in _ptmListhash)
        {
            if (keyValuePair.Value.ModificationSetId == modificationSetId &&
                keyValuePair.Value.ModificationId == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// start is one-based and end is inclusive. For seq GA with start 1 and end 2, the loop visits
    /// indices 0 and 1 and returns water plus G plus A. One water mass is added for the whole
    /// chain, so an empty range returns the water mass alone. end must not exceed seq.Length, or
    /// the indexer throws.
    /// </summary>
    double GetSequenceMass(string seq, int start, int end, MassType massType, ICoreInformationProvider provider)
    {
        var mass = provider.GetWaterMass(massType);

        for (var i = start - 1; i < end; i++)
        {
            mass += provider.GetResidue(seq[i]).GetMass(massType);
        }

        return mass;
    }

    #region Hash CRC Methods



    // Create the lookup table
    private static readonly ulong[] crc64_table = new ulong[]{0ul, 4823603603198064275ul, 9647207206396128550ul, 14344283933443513269ul, 5274672035359026399ul, 847670339082705484ul, 14759040976900489721ul, 10241823793177474922ul, 10549344070718052798ul, 15030250704074698541ul, 1695340678165410968ul, 6158653484774949387ul, 15804726273676621153ul, 11071337880091427826ul, 6824194888265062471ul, 2036903512645398228ul, 7367177604490692079ul, 2651944067726553980ul, 16419204125234161865ul, 11613757334439845466ul, 3390681356330821936ul, 7926053118503640995ul, 12317306969549898774ul, 16726154088988619397ul, 17607865585094646865ul, 13162708473643690690ul, 8194994013375312247ul, 3695931686473304036ul, 13648389776530124942ul, 18417527692557321757ul, 4073807025290796456ul, 8825348881154370363ul, 14734355208981384158ul, 10271039580541631821ul, 5303888135453107960ul, 822984195088142443ul, 9604374506261047041ul, 14391664176758772114ul, 47380625301539367ul, 4780770595170139316ul, 6781362712661643872ul, 2084283301222999283ul, 15852106237007281990ul, 11028505464239851989ul, 1670654249350217407ul, 6187869865390245932ul, 10578560694269006745ul, 15005564104267687178ul, 12269926345859042865ul, 16768987096479742114ul, 3433514057002836759ul, 7878672873577829764ul, 16389988026750624494ul, 11638443477897467005ul, 7391863372946608072ul, 2622728278751721819ul, 4044590402276644751ul, 8850035479350698268ul, 13673076206955870889ul, 18388311311405091898ul, 8147614050581592912ul, 3738764100714335683ul, 17650697762308740726ul, 13115328684529279205ul, 15709965168302367023ul, 11021966344253216700ul, 6909860770376862729ul, 2095335087373712026ul, 10607776270906215920ul, 15115916238825782115ul, 1645968390176284886ul, 6063892853452478021ul, 5216239979862816913ul, 762004938812542466ul, 14808413130408695223ul, 10336584279807992612ul, 94761250603078734ul, 4872975272980325085ul, 9561541190340278632ul, 14285852213486374907ul, 13562725425323287744ul, 18359094313119879763ul, 4168566602445998566ul, 8874722219015798645ul, 17657238303940757535ul, 13257468400305012364ul, 8136561383943382329ul, 3610266854770152362ul, 3341308498700434814ul, 7831293060043656173ul, 12375739730780491864ul, 16811819059476047563ul, 7452841817450123681ul, 2710377314828461874ul, 16324444680414493831ul, 11564384134825822740ul, 1621282580641819377ul, 6093108618008534114ul, 10636992411005044695ul, 15091230119249932612ul, 6867028114005673518ul, 2142715359940571325ul, 15757345747155659528ul, 10979133309658045851ul, 9518708972583580495ul, 14333231979791697372ul, 142141253402664553ul, 4830142882085382394ul, 14783726745893216144ul, 10365800689136969987ul, 5245456557503443638ul, 737318311902463013ul, 8089180804553289502ul, 3653099890976004493ul, 17700070958701396536ul, 13210088128275084459ul, 4139350461810230209ul, 8899408340202190162ul, 13587411233247080167ul, 18329878549100632180ul, 16295228101163185824ul, 11589070762272702515ul, 7477528201428671366ul, 2681160907110034709ul, 12328359726370364031ul, 16854651450907929836ul, 3384140715920324441ul, 7783913295349006794ul, 17796789492404876493ul, 12973186262895182430ul, 8294265019745835499ul, 3597188614796881784ul, 13819721540753725458ul, 18246723593521770113ul, 4190670174747424052ul, 8707887697765516199ul, 7249714899603402099ul, 2768808468102880224ul, 16248400991498780757ul, 11785088403942012614ul, 3291936780352569772ul, 8025325358597240639ul, 12127785706904956042ul, 16915077318774037017ul, 10432479959725633826ul, 15147713122803500977ul, 1524009877625084932ul, 6329456346323069591ul, 15705454305770282493ul, 11170082187107838830ul, 6635271944638132443ul, 2226424485906433608ul, 189522501206157468ul, 4634679410803088911ul, 9745950545960650170ul, 14245012653811987241ul, 5445476407655580739ul, 676338306971005648ul, 14876502445374089573ul, 10124960353263198198ul, 4215391513593610003ul, 8678706776937023872ul, 13790540925671641653ul, 18271444552530207910ul, 8337133204891997132ul, 3549843186494580063ul, 17749444438031597290ul, 13016054137459951737ul, 12170653315997410989ul, 16867732534171963454ul, 3244592164593781643ul, 8068192726900473112ul, 16273122767886764658ul, 11755906975779290337ul, 7220533709540304724ul, 2793530071884239303ul, 6682616997400869628ul, 2183556611878603887ul, 15662586120087312346ul, 11217427617020813641ul, 1553190491096487459ul, 6304735387851432112ul, 10407758620342516485ul, 15176894045242543510ul, 14905683634900247362ul, 10100238751092381137ul, 5420754629656923748ul, 705519735670536439ul, 9793295161182637981ul, 14202145287119436046ul, 146654890503152315ul, 4682024195942093864ul, 3242565161283638754ul, 7930564333232481137ul, 12186217236017068228ul, 17000743249723264599ul, 7335380351123765565ul, 2827240748300537774ul, 16153640314560107547ul, 11735716164790313608ul, 13734056228011347036ul, 18188291445129067215ul, 4285430719881142650ul, 8757259798139230185ul, 17846161249714921603ul, 13067947420601767440ul, 8235833358291897765ul, 3511522545606540086ul, 5387043107155988493ul, 590673871457609374ul, 14925875833148783915ul, 10219719885873843128ul, 284282506805329106ul, 4684052045342640705ul, 9660285764170764788ul, 14186579979835500391ul, 15610694155489642931ul, 11120709418076880672ul, 6720936860919424149ul, 2284857304564388358ul, 10490913115006887276ul, 15233377424362361855ul, 1474636623804926026ul, 6234696958930763481ul, 16178361609106579004ul, 11706535215248140463ul, 7306199781952008986ul, 2851961734412043657ul, 12229085463316509411ul, 16953397843693241456ul, 3195220067441434565ul, 7973432182840617302ul, 8278700923620460418ul, 3464177731752866065ul, 17798816680404380324ul, 13110814815472245815ul, 4310152537884486493ul, 8728078392784608718ul, 13704874997943502459ul, 18213013024491712744ul, 9707630858549910483ul, 14143712128616820032ul, 241414281116563189ul, 4731397450835853414ul, 14955056402857342732ul, 10194998898151653791ul, 5362321814220069418ul, 619854820462849209ul, 1503817855483314797ul, 6209975379031176446ul, 10466191297540353867ul, 15262558828106308056ul, 6768281431840648882ul, 2241989909157107745ul, 15567826590698013588ul, 11168054230320002311ul};

    ///
    /// This function generates a 64-bit checksum for the specified sequence
    ///
    public static ulong GetFileHash(string sequence)
    {
        // Hashes the ASCII bytes of the sequence, with any non-ASCII character encoded as '?'
        // first.
        return Get_CRC64(Encoding.ASCII.GetBytes(sequence));
    }

    /// <summary>
    /// Table-driven 64-bit CRC that processes the most significant byte first. Each step XORs the
    /// top byte of Result with the next data byte and uses that value to pick a table entry. It
    /// then shifts Result left by eight bits and XORs in the entry. Result starts as all ones and
    /// is inverted at the end, so an empty array returns 0.
    /// </summary>
    public static ulong Get_CRC64(byte[] Data)
    {
        ulong Result = 0xffffffffffffffff;

        for (var i = 0; i < Data.Length; i++)
        {
            // Masking with 0xFF keeps the index within 0 to 255 for the table lookup.
            var lookupIndex = ((uint)(Result >> 56) ^ (uint)Data[i]) & 0xFF;
            var loookUpValue = crc64_table[lookupIndex];
            Result = loookUpValue ^ (Result << 8);
        }


        return Result ^ 0xffffffffffffffff;
    }

    #endregion Hash CRC Methods

    /// <summary>
    /// Get the xml string value used for the feature type
    /// </summary>
    /// <param name="UniProtTextFeatureType"></param>
    /// <returns></returns>
    private string GetXmlFeatureType(string UniProtTextFeatureType)
    {
        // Matching is exact and case-sensitive. Several input spellings map to one output; for
        // example, SIGNAL and ENDOGENOUSCLEAVAGE both yield signal peptide.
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

            case "MONOMERSUBSTITUTIONCUSTOM":
                return "monomer substitution custom";

            case "ZN_FING":
                return "zinc finger region";

            case "UNKNOWN":
                // UNKNOWN passes through in upper case instead of being mapped to lower-case
                // wording.
                return "UNKNOWN";


            default:
                // A feature type with no case here makes WriteEntry throw as soon as it meets a
                // feature of that type, so a new enum value needs its own case.
                throw new ArgumentOutOfRangeException("featureType");
        }
    }
}
