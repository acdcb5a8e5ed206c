using System;
using System.Globalization;
using System.Text;
using TopDown.Proteomics;
using TopDown.ResultReport;

namespace TopDown.Tools
{
    public static partial class Utility
    {
        /// <summary>
        /// The modification name of a UniProt feature description as the resid_swissprot table
        /// holds it: the text before any "; ..." note, without a closing period or surrounding
        /// spaces. For example, "Phosphoserine; by CK2." gives "Phosphoserine".
        /// </summary>
        public static string CleanUniprotIdentifier(string identifier)
        {
            var clean = identifier;
            var note = clean.IndexOf(';');

            if (note >= 0)
            {
                clean = clean.Substring(0, note);
            }

            return clean.Trim().TrimEnd('.').Trim();
        }

        /// <summary>
        /// Reads the RESID strings the protein_form tables store: "(n)" before a residue is RESID
        /// modification n on it, "[x]" before a residue is a custom mass of x Da on it; every other
        /// character is a residue. For example, "(21)MA[15.99]K" gives "MAK" with RESID 21 at index 0
        /// and 15.99 Da at index 2.
        /// </summary>
        public static SequenceModificationInfo ConvertResidToSequence(this string resid, ICoreInformationProvider informationProvider = null)
        {
            var info = new SequenceModificationInfo();
            var sequence = new StringBuilder(resid.Length);
            int? residId = null;
            double? customMass = null;

            for (int i = 0; i < resid.Length; i++)
            {
                if (resid[i] == '(' || resid[i] == '[')
                {
                    var close = resid[i] == '(' ? ')' : ']';
                    var end = resid.IndexOf(close, i + 1);

                    if (end < 0)
                    {
                        throw new FormatException($"Unclosed '{resid[i]}' in RESID string '{resid}'.");
                    }

                    var text = resid.Substring(i + 1, end - i - 1);

                    if (close == ')')
                    {
                        residId = int.Parse(text, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        customMass = double.Parse(text, CultureInfo.InvariantCulture);
                    }

                    i = end;
                    continue;
                }

                // With a provider, residue symbols are checked against it, so an unknown letter fails here.
                informationProvider?.GetResidue(resid[i]);

                if (residId.HasValue)
                {
                    info.Features.Add(ProteinFeature.CreateResidPtm(sequence.Length, residId.Value));
                    residId = null;
                }

                if (customMass.HasValue)
                {
                    info.CustomModificationIndexes.Add(new CustomMassIndexPair(sequence.Length, customMass.Value));
                    customMass = null;
                }

                sequence.Append(resid[i]);
            }

            info.Sequence = sequence.ToString();
            return info;
        }

        /// <summary>
        /// Splits a PUF hit description, written as the accession, a space and the entry's
        /// description ("P69905 RecName: Full=Hemoglobin subunit alpha;"), into its parts. A second
        /// word holding an underscore is the UniProt id ("P69905 HBA_HUMAN Hemoglobin ..."), and a
        /// "sp|P69905|HBA_HUMAN" first word gives both. A description without a space gives null.
        /// </summary>
        public static ProteinEntryResultInfo ParseProteinDescription(string description)
        {
            var text = description?.Trim();
            var space = text == null ? -1 : text.IndexOf(' ');

            if (space <= 0)
            {
                return null;
            }

            var info = new ProteinEntryResultInfo { Accession = text.Substring(0, space) };
            var rest = text.Substring(space + 1).Trim();
            var parts = info.Accession.Split('|');

            if (parts.Length == 3)
            {
                info.Accession = parts[1];
                info.UniprotId = parts[2];
            }
            else
            {
                var next = rest.IndexOf(' ');
                var word = next < 0 ? rest : rest.Substring(0, next);

                if (word.Contains('_') && !word.Contains('='))
                {
                    info.UniprotId = word;
                    rest = next < 0 ? string.Empty : rest.Substring(next + 1).Trim();
                }
            }

            info.Description = rest;
            return info;
        }
    }
}
