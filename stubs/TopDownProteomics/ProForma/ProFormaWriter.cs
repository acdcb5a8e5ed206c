// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TopDownProteomics.ProForma
{
    /// <summary>Writes a ProFormaTerm as ProForma 2.0 text that ProFormaParser reads back to the same term.</summary>
    public class ProFormaWriter
    {
        public string WriteString(ProFormaTerm term)
        {
            if (term == null)
                throw new ArgumentNullException(nameof(term));

            var sb = new StringBuilder();

            if (term.GlobalModifications != null)
            {
                foreach (var global in term.GlobalModifications)
                {
                    if (global.TargetAminoAcids != null && global.TargetAminoAcids.Count > 0)
                        sb.Append("<[").Append(WriteDescriptors(global.Descriptors)).Append("]@")
                          .Append(string.Join(",", global.TargetAminoAcids)).Append('>');
                    else
                        sb.Append('<').Append(string.Join("|", global.Descriptors.Select(d => d.Value))).Append('>');
                }
            }

            if (term.UnlocalizedTags != null)
            {
                foreach (var tag in term.UnlocalizedTags)
                {
                    sb.Append('[').Append(WriteDescriptors(tag.Descriptors)).Append(']');
                    if (tag.Count != 1)
                        sb.Append('^').Append(tag.Count.ToString(CultureInfo.InvariantCulture));
                }
                if (term.UnlocalizedTags.Count > 0)
                    sb.Append('?');
            }

            if (term.LabileDescriptors != null && term.LabileDescriptors.Count > 0)
                sb.Append('{').Append(WriteDescriptors(term.LabileDescriptors)).Append('}');

            if (term.NTerminalDescriptors != null && term.NTerminalDescriptors.Count > 0)
                sb.Append('[').Append(WriteDescriptors(term.NTerminalDescriptors)).Append("]-");

            string sequence = term.Sequence ?? string.Empty;

            // Brackets written after each residue, and range openings before each residue.
            var after = new List<string>[sequence.Length];
            var opens = new int[sequence.Length];

            void AddAfter(int index, string text)
            {
                if (index < 0 || index >= sequence.Length)
                    throw new ArgumentOutOfRangeException(nameof(term), $"Modification index {index} is outside the sequence.");
                (after[index] ??= new List<string>()).Add(text);
            }

            if (term.Tags != null)
            {
                foreach (var tag in term.Tags)
                {
                    if (tag.ZeroBasedEndIndex != tag.ZeroBasedStartIndex)
                    {
                        opens[tag.ZeroBasedStartIndex]++;
                        AddAfter(tag.ZeroBasedEndIndex, ")[" + WriteDescriptors(tag.Descriptors) + "]");
                    }
                    else
                    {
                        AddAfter(tag.ZeroBasedStartIndex, "[" + WriteDescriptors(tag.Descriptors) + "]");
                    }
                }
            }

            if (term.TagGroups != null)
            {
                foreach (var group in term.TagGroups)
                {
                    bool first = true;
                    foreach (var member in group.Members)
                    {
                        string weight = member.Weight != 0 ? "(" + member.Weight.ToString("R", CultureInfo.InvariantCulture) + ")" : "";
                        string text = (first ? WriteDescriptor(group) : "") + "#" + group.Name + weight;
                        if (member.ZeroBasedEndIndex != member.ZeroBasedStartIndex)
                        {
                            opens[member.ZeroBasedStartIndex]++;
                            AddAfter(member.ZeroBasedEndIndex, ")[" + text + "]");
                        }
                        else
                        {
                            AddAfter(member.ZeroBasedStartIndex, "[" + text + "]");
                        }
                        first = false;
                    }
                }
            }

            for (int i = 0; i < sequence.Length; i++)
            {
                sb.Append('(', opens[i]);
                sb.Append(sequence[i]);
                if (after[i] != null)
                {
                    // A residue's own tags come before the closing of ranges ending there.
                    foreach (var text in after[i].Where(t => t[0] == '['))
                        sb.Append(text);
                    foreach (var text in after[i].Where(t => t[0] == ')'))
                        sb.Append(text);
                }
            }

            if (term.CTerminalDescriptors != null && term.CTerminalDescriptors.Count > 0)
                sb.Append("-[").Append(WriteDescriptors(term.CTerminalDescriptors)).Append(']');

            return sb.ToString();
        }

        private static string WriteDescriptors(IEnumerable<IProFormaDescriptor> descriptors)
        {
            return string.Join("|", descriptors.Select(WriteDescriptor));
        }

        internal static string WriteDescriptor(IProFormaDescriptor descriptor)
        {
            string value = descriptor.Value ?? string.Empty;
            switch (descriptor.Key)
            {
                case ProFormaKey.Identifier:
                    return HasAccessionPrefix(value) ? value : AccessionPrefix(descriptor.EvidenceType) + value;
                case ProFormaKey.Name:
                    if (descriptor.EvidenceType == ProFormaEvidenceType.None || HasAccessionPrefix(value))
                        return value;
                    return ShortPrefix(descriptor.EvidenceType) + value;
                case ProFormaKey.Mass:
                    if (descriptor.EvidenceType == ProFormaEvidenceType.None)
                        return value;
                    return (descriptor.EvidenceType == ProFormaEvidenceType.Observed ? "Obs:" : ShortPrefix(descriptor.EvidenceType)) + value;
                case ProFormaKey.Formula:
                    return "Formula:" + value;
                case ProFormaKey.Glycan:
                    return "Glycan:" + value;
                case ProFormaKey.Info:
                    return "INFO:" + value;
                default:
                    return value;
            }
        }

        private static bool HasAccessionPrefix(string value)
        {
            return value.StartsWith("UNIMOD:", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith("MOD:", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith("RESID:", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith("XLMOD:", StringComparison.OrdinalIgnoreCase)
                || value.StartsWith("GNO:", StringComparison.OrdinalIgnoreCase);
        }

        private static string AccessionPrefix(ProFormaEvidenceType evidence) => evidence switch
        {
            ProFormaEvidenceType.Unimod => "UNIMOD:",
            ProFormaEvidenceType.PsiMod => "MOD:",
            ProFormaEvidenceType.Resid => "RESID:",
            ProFormaEvidenceType.XlMod => "XLMOD:",
            ProFormaEvidenceType.Gno => "GNO:",
            _ => "",
        };

        private static string ShortPrefix(ProFormaEvidenceType evidence) => evidence switch
        {
            ProFormaEvidenceType.Unimod => "U:",
            ProFormaEvidenceType.PsiMod => "M:",
            ProFormaEvidenceType.Resid => "R:",
            ProFormaEvidenceType.XlMod => "X:",
            ProFormaEvidenceType.Gno => "G:",
            _ => "",
        };
    }
}
