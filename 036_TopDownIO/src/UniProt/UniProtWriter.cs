/*
 * Writes UniProtEntry objects as UniProt flat-text records through the inherited StreamWriter.
 * WriteEntry is the single public entry point and fixes the record order: ID, AC, DE, an optional
 * alternative-products comment block, FT feature lines, the SQ header, the wrapped sequence and a
 * closing "//" line. The private helpers each emit one line type with fixed column padding.
 * Two-letter line codes share a five-column prefix built by the two-argument WriteLine.
 */
using System;
using System.Globalization;
using System.IO;

namespace TopDown.IO.UniProt
{
    public class UniProtWriter : StreamWriter
    {
        public UniProtWriter(Stream stream)
            : base(stream)
        {
        }

        public UniProtWriter(string path)
            : base(path)
        {
        }

        public void WriteEntry(UniProtEntry entry, bool zalmerixDescriptionHack = false)
        {
            WriteId(entry);
            // Accessions are joined with "; " and a final semicolon is appended, so ["P1","P2"]
            // becomes "P1; P2;".
            WriteLine("AC", string.Join("; ", entry.AccessionNumbers) + ";");
            // A semicolon is appended only when the name lacks one, so the DE line always ends the
            // name with exactly one semicolon.
            var recommendedName = entry.RecommendedName.Full.EndsWith(";")
                                      ? entry.RecommendedName.Full
                                      : entry.RecommendedName.Full + ";";
            var gi = "";
            // Only the first comment of type "GI" is used; the loop breaks after it. When none
            // exists, gi stays empty and nothing is added.
            foreach (var comment in entry.Comments)
            {
                if (comment.Type == "GI")
                {
                    gi = " GI Numbers: " + comment.Text;
                    break;
                }
            }
            // When zalmerixDescriptionHack is true, the "RecName: Full=" prefix is dropped and the
            // bare name is written.
            if (zalmerixDescriptionHack)
                WriteLine("DE", string.Format("{0}{1}", recommendedName, gi));
            else
                WriteLine("DE", string.Format("RecName: Full={0}{1}", recommendedName, gi));
            WriteIsoforms(entry);
            // Unknown features are skipped here, so this path never emits an UNKNOWN key.
            foreach (UniProtFeature feature in entry.Features)
            {
                if (feature.Type != UniprotFeatureType.Unknown)
                    WriteFeature(feature);
            }
            WriteSequenceHeader(entry);
            WriteSequence(entry.Sequence);
            WriteLine("//");
        }

        private void WriteId(UniProtEntry entry)
        {
            // The Id is padded to 24 columns. "Reviewed;" gets two extra spaces to match the 11
            // characters of "Unreviewed;". The length is right-aligned in 10 columns, so the AA
            // field lines up in both cases.
            WriteLine("ID   {0}{1}{2} AA.", 
                entry.Id.PadRight(24),
                entry.Reviewed ? "Reviewed;" + "  " : "Unreviewed;",
                entry.Sequence.Length.ToString(CultureInfo.InvariantCulture).PadLeft(10));
        }

        private void WriteIsoforms(UniProtEntry entry)
        {
            // No block is written for zero or one isoform; Count is read, so a null Isoforms
            // collection throws.
            if (entry.Isoforms.Count <= 1)
                return;

            WriteLine("CC   -!- ALTERNATIVE PRODUCTS:");
            WriteLine("CC       Event=Alternative splicing; Named isoforms={0};", entry.Isoforms.Count);

            foreach (UniProtIsoform isoform in entry.Isoforms)
            {
                // A null or empty Note yields a null argument, which string formatting renders as
                // nothing, so the line ends right after "Sequence=...;".
                WriteLine("CC       Name={0}; IsoId={1}; Sequence={2};{3}",
                    isoform.Name, isoform.Id, string.Join(", ", isoform.FeatureIds),
                    string.IsNullOrEmpty(isoform.Note) ? null : string.Format(" Note={0};", isoform.Note));
            }
        }

        private void WriteFeature(UniProtFeature feature)
        {
            // The key is padded to 8 columns and each position is right-aligned in 6 columns; the
            // description is followed by a period.
            WriteLine("FT   {0} {1} {2}       {3}.", 
                GetKeyNameFromFeatureType(feature.Type).PadRight(8),
                feature.StartPosition.ToString().PadLeft(6),
                feature.EndPosition.ToString().PadLeft(6),
                feature.Description);
            // The FTId continuation line is written only for a non-empty feature Id.
            if (!string.IsNullOrEmpty(feature.Id))
                WriteLine("FT                                /FTId=" + feature.Id + ".");
        }

        private void WriteSequenceHeader(UniProtEntry entry)
        {
            // The CRC64 field is a constant string, not computed from the sequence; the length and
            // mass are formatted with the current culture.
            WriteLine("SQ   SEQUENCE   {0} AA;  {1} MW;  0000000000000000 CRC64;", entry.Sequence.Length, entry.SequenceMass);
        }

        private void WriteSequence(string sequence)
        {
            // Residues are wrapped at 60 per line, with five leading spaces and a space after
            // every tenth residue. For i=0 the indent is written first; i=9 writes the residue
            // plus a space; i=59 also leaves a trailing space; i=60 starts a new line. The i%60
            // test never clashes with the (i+1)%10 test, because i%60==0 makes (i+1)%10 equal 1.
            // An empty sequence writes only the final line break.
            for (int i = 0; i < sequence.Length; i++)
            {
                if (i % 60 == 0)
                {
                    if (i != 0)
                        WriteLine();
                    Write("     ");
                    Write(sequence[i]);
                }
                else if ((i + 1)%10 == 0)
                {
                    Write(sequence[i]);
                    Write(" ");
                }
                else
                {
                    Write(sequence[i]);
                }
            }
            WriteLine();
        }

        private void WriteLine(string header, string value)
        {
            // A two-letter code plus three spaces gives the five-character prefix, for example "AC
            // ".
            WriteLine("{0}   {1}", header, value);
        }

        /// <summary>
        /// Maps each feature enum value to its flat-file key; any value outside the listed cases
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetKeyNameFromFeatureType(UniprotFeatureType featureType)
        {
          switch (featureType)
          {
            case UniprotFeatureType.ActSite:
              return "ACT_SITE";
            case UniprotFeatureType.Binding:
              return "BINDING";
            case UniprotFeatureType.CaBind:
              return "CA_BIND";
            case UniprotFeatureType.Carbohyd:
              return "CARBOHYD";
            case UniprotFeatureType.Chain:
              return "CHAIN";
            case UniprotFeatureType.Coiled:
              return "COILED";
            case UniprotFeatureType.CompBias:
              return "COMPBIAS";
            case UniprotFeatureType.Conflict:
              return "CONFLICT";
            case UniprotFeatureType.CrossLnk:
              return "CROSSLNK";
            case UniprotFeatureType.DisulfId:
              return "DISULFID";
            case UniprotFeatureType.DnaBind:
              return "DNA_BIND";
            case UniprotFeatureType.Domain:
              return "DOMAIN";
            case UniprotFeatureType.Helix:
              return "HELIX";
            case UniprotFeatureType.InitMet:
              return "INIT_MET";
            case UniprotFeatureType.Intramem:
              return "INTRAMEM";
            case UniprotFeatureType.Lipid:
              return "LIPID";
            case UniprotFeatureType.Metal:
              return "METAL";
            case UniprotFeatureType.ModRes:
              return "MOD_RES";
            case UniprotFeatureType.Motif:
              return "MOTIF";
            case UniprotFeatureType.Mutagen:
              return "MUTAGEN";
            case UniprotFeatureType.NonCons:
              return "NON_CONS";
            case UniprotFeatureType.NonStd:
              return "NON_STD";
            case UniprotFeatureType.NonTer:
              return "NON_TER";
            case UniprotFeatureType.NpBind:
              return "NP_BIND";
            case UniprotFeatureType.Peptide:
              return "PEPTIDE";
            case UniprotFeatureType.Propep:
              return "PROPEP";
            case UniprotFeatureType.Region:
              return "REGION";
            case UniprotFeatureType.Repeat:
              return "REPEAT";
            case UniprotFeatureType.Signal:
              return "SIGNAL";
            case UniprotFeatureType.Site:
              return "SITE";
            case UniprotFeatureType.Strand:
              return "STRAND";
            case UniprotFeatureType.TopoDom:
              return "TOPO_DOM";
            case UniprotFeatureType.Transit:
              return "TRANSIT";
            case UniprotFeatureType.Transmem:
              return "TRANSMEM";
            case UniprotFeatureType.Turn:
              return "TURN";
            case UniprotFeatureType.Unsure:
              return "UNSURE";
            case UniprotFeatureType.Variant:
              return "VARIANT";
            case UniprotFeatureType.VarSeq:
              return "VAR_SEQ";
            case UniprotFeatureType.ZnFing:
              return "ZN_FING";
            case UniprotFeatureType.Unknown:
              return "UNKNOWN";
            default:
              throw new ArgumentOutOfRangeException("featureType");
          }
        }
    }
}
