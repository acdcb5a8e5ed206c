// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TopDownProteomics.ProForma
{
    /// <summary>
    /// Reads ProForma 2.0 text: global modifications "&lt;[X]@C,M&gt;" and isotope labels "&lt;13C&gt;",
    /// unlocalized "[X]^2?" / "[X]?", labile "{X}", N-terminal "[X]-", residue tags "S[X]", ranges
    /// "(PEP)[X]", tag groups "[X#g1]" ... "[#g1]" (with optional "(0.75)" weights) and C-terminal
    /// "-[X]". Descriptors in one bracket are separated by '|'. Whatever ProFormaWriter writes reads
    /// back to the same term.
    /// </summary>
    public class ProFormaParser
    {
        public ProFormaTerm ParseString(ReadOnlySpan<char> proFormaSequence)
        {
            string text = proFormaSequence.ToString().Trim();
            if (text.Length == 0)
                throw new ProFormaParseException("Empty ProForma sequence.");

            int i = 0;
            List<ProFormaGlobalModification>? globals = null;
            List<ProFormaUnlocalizedTag>? unlocalized = null;
            List<ProFormaDescriptor>? labile = null;
            List<ProFormaDescriptor>? nTerm = null;
            List<ProFormaDescriptor>? cTerm = null;
            List<ProFormaTag>? tags = null;
            var groups = new Dictionary<string, GroupBuilder>(StringComparer.Ordinal);
            var groupOrder = new List<string>();

            // Global modifications.
            while (i < text.Length && text[i] == '<')
            {
                int close = FindClosing(text, i, '<', '>');
                string inner = text.Substring(i + 1, close - i - 1);
                i = close + 1;
                (globals ??= new List<ProFormaGlobalModification>()).Add(ParseGlobal(inner));
            }

            // Unlocalized tags and labile modifications, then the N-terminal modification.
            while (i < text.Length && (text[i] == '[' || text[i] == '{'))
            {
                if (text[i] == '{')
                {
                    int close = FindClosing(text, i, '{', '}');
                    (labile ??= new List<ProFormaDescriptor>()).AddRange(ParseDescriptors(text.Substring(i + 1, close - i - 1), null, 0, groups, groupOrder));
                    i = close + 1;
                    continue;
                }

                // A run of brackets followed by '?' (maybe with ^n) is unlocalized; followed by '-' it is N-terminal.
                int j = i;
                var brackets = new List<string>();
                while (j < text.Length && text[j] == '[')
                {
                    int close = FindClosing(text, j, '[', ']');
                    brackets.Add(text.Substring(j + 1, close - j - 1));
                    j = close + 1;
                    if (j < text.Length && text[j] == '^')
                    {
                        int start = ++j;
                        while (j < text.Length && char.IsDigit(text[j])) j++;
                        int count = int.Parse(text.AsSpan(start, j - start), NumberStyles.None, CultureInfo.InvariantCulture);
                        brackets[brackets.Count - 1] = count.ToString(CultureInfo.InvariantCulture) + "\u0001" + brackets[brackets.Count - 1];
                    }
                }

                if (j < text.Length && text[j] == '?')
                {
                    foreach (var b in brackets)
                    {
                        int count = 1;
                        string content = b;
                        int mark = b.IndexOf('\u0001');
                        if (mark >= 0)
                        {
                            count = int.Parse(b.Substring(0, mark), CultureInfo.InvariantCulture);
                            content = b.Substring(mark + 1);
                        }
                        (unlocalized ??= new List<ProFormaUnlocalizedTag>()).Add(new ProFormaUnlocalizedTag(count, ParseDescriptors(content, null, 0, groups, groupOrder)));
                    }
                    i = j + 1;
                }
                else if (j < text.Length && text[j] == '-')
                {
                    foreach (var b in brackets)
                        (nTerm ??= new List<ProFormaDescriptor>()).AddRange(ParseDescriptors(b, null, 0, groups, groupOrder));
                    i = j + 1;
                    break;
                }
                else
                {
                    throw new ProFormaParseException($"Modification without a residue at position {i} in '{text}'.");
                }
            }

            // Residues.
            var sequence = new StringBuilder();
            var rangeStarts = new Stack<int>();
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsLetter(c))
                {
                    sequence.Append(char.ToUpperInvariant(c));
                    i++;
                }
                else if (c == '(')
                {
                    rangeStarts.Push(sequence.Length);
                    i++;
                }
                else if (c == ')')
                {
                    if (rangeStarts.Count == 0)
                        throw new ProFormaParseException($"Unmatched ')' in '{text}'.");
                    int start = rangeStarts.Pop();
                    int end = sequence.Length - 1;
                    i++;
                    if (i >= text.Length || text[i] != '[')
                        throw new ProFormaParseException($"A range must be followed by a modification in '{text}'.");
                    i = ReadTags(text, i, start, end, ref tags, groups, groupOrder);
                }
                else if (c == '[')
                {
                    if (sequence.Length == 0)
                        throw new ProFormaParseException($"Modification without a residue in '{text}'.");
                    int index = sequence.Length - 1;
                    i = ReadTags(text, i, index, index, ref tags, groups, groupOrder);
                }
                else if (c == '-')
                {
                    i++;
                    while (i < text.Length && text[i] == '[')
                    {
                        int close = FindClosing(text, i, '[', ']');
                        (cTerm ??= new List<ProFormaDescriptor>()).AddRange(ParseDescriptors(text.Substring(i + 1, close - i - 1), null, 0, groups, groupOrder));
                        i = close + 1;
                    }
                    if (i < text.Length)
                        throw new ProFormaParseException($"Unexpected text after the C-terminal modification in '{text}'.");
                }
                else if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else
                {
                    throw new ProFormaParseException($"Unexpected character '{c}' at position {i} in '{text}'.");
                }
            }

            if (rangeStarts.Count > 0)
                throw new ProFormaParseException($"Unclosed '(' in '{text}'.");
            if (sequence.Length == 0)
                throw new ProFormaParseException($"No residues in '{text}'.");

            List<ProFormaTagGroup>? tagGroups = null;
            foreach (var name in groupOrder)
            {
                var g = groups[name];
                if (g.Descriptor == null)
                    throw new ProFormaParseException($"Tag group '#{name}' has no modification in '{text}'.");
                (tagGroups ??= new List<ProFormaTagGroup>()).Add(new ProFormaTagGroup(name, g.Descriptor.Key, g.Descriptor.EvidenceType, g.Descriptor.Value, g.Members));
            }

            return new ProFormaTerm(sequence.ToString(), tags, nTerm, cTerm, labile, unlocalized, tagGroups, globals);
        }

        private sealed class GroupBuilder
        {
            public ProFormaDescriptor? Descriptor;
            public List<ProFormaMembershipDescriptor> Members = new List<ProFormaMembershipDescriptor>();
        }

        private static int ReadTags(string text, int i, int start, int end, ref List<ProFormaTag>? tags,
            Dictionary<string, GroupBuilder> groups, List<string> groupOrder)
        {
            while (i < text.Length && text[i] == '[')
            {
                int close = FindClosing(text, i, '[', ']');
                var member = new ProFormaMembershipDescriptor(start, end);
                var descriptors = ParseDescriptors(text.Substring(i + 1, close - i - 1), member, 1, groups, groupOrder);
                if (descriptors.Count > 0)
                    (tags ??= new List<ProFormaTag>()).Add(new ProFormaTag(start, end, descriptors));
                i = close + 1;
            }
            return i;
        }

        private static ProFormaGlobalModification ParseGlobal(string inner)
        {
            int at = inner.LastIndexOf('@');
            if (inner.StartsWith("[", StringComparison.Ordinal) && at > 0)
            {
                int close = FindClosing(inner, 0, '[', ']');
                var descriptors = ParseDescriptors(inner.Substring(1, close - 1), null, 0, null, null);
                var targets = inner.Substring(at + 1).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0)
                    .Select(x => char.ToUpperInvariant(x[0])).ToList();
                return new ProFormaGlobalModification(descriptors, targets);
            }

            // Isotope label such as "13C" or "15N".
            return new ProFormaGlobalModification(new List<ProFormaDescriptor> { new ProFormaDescriptor(ProFormaKey.Name, ProFormaEvidenceType.None, inner.Trim()) }, null);
        }

        /// <summary>Splits "a|b#g1(0.5)" into descriptors; a '#name' part joins the place to that tag group.</summary>
        private static List<ProFormaDescriptor> ParseDescriptors(string content, ProFormaMembershipDescriptor? place, int _,
            Dictionary<string, GroupBuilder>? groups, List<string>? groupOrder)
        {
            var result = new List<ProFormaDescriptor>();
            foreach (var rawPart in SplitTopLevel(content, '|'))
            {
                string part = rawPart.Trim();
                if (part.Length == 0)
                    continue;

                int hash = part.IndexOf('#');
                if (hash >= 0 && place != null && groups != null && groupOrder != null)
                {
                    string groupPart = part.Substring(hash + 1);
                    string descriptorText = part.Substring(0, hash).Trim();
                    double weight = 0;
                    int paren = groupPart.IndexOf('(');
                    if (paren >= 0 && groupPart.EndsWith(")", StringComparison.Ordinal))
                    {
                        weight = double.Parse(groupPart.Substring(paren + 1, groupPart.Length - paren - 2), NumberStyles.Float, CultureInfo.InvariantCulture);
                        groupPart = groupPart.Substring(0, paren);
                    }

                    if (!groups.TryGetValue(groupPart, out var group))
                    {
                        group = new GroupBuilder();
                        groups[groupPart] = group;
                        groupOrder.Add(groupPart);
                    }
                    group.Members.Add(new ProFormaMembershipDescriptor(place.ZeroBasedStartIndex, place.ZeroBasedEndIndex, weight));
                    if (descriptorText.Length > 0)
                    {
                        if (group.Descriptor != null)
                            throw new ProFormaParseException($"Tag group '#{groupPart}' is given two modifications.");
                        group.Descriptor = ParseDescriptor(descriptorText);
                    }
                    continue;
                }

                result.Add(ParseDescriptor(part));
            }
            return result;
        }

        private static readonly (string Prefix, ProFormaKey Key, ProFormaEvidenceType Evidence, bool KeepPrefix)[] Prefixes =
        {
            ("UNIMOD:", ProFormaKey.Identifier, ProFormaEvidenceType.Unimod, true),
            ("MOD:", ProFormaKey.Identifier, ProFormaEvidenceType.PsiMod, true),
            ("RESID:", ProFormaKey.Identifier, ProFormaEvidenceType.Resid, true),
            ("XLMOD:", ProFormaKey.Identifier, ProFormaEvidenceType.XlMod, true),
            ("GNO:", ProFormaKey.Identifier, ProFormaEvidenceType.Gno, true),
            ("U:", ProFormaKey.Name, ProFormaEvidenceType.Unimod, false),
            ("M:", ProFormaKey.Name, ProFormaEvidenceType.PsiMod, false),
            ("R:", ProFormaKey.Name, ProFormaEvidenceType.Resid, false),
            ("X:", ProFormaKey.Name, ProFormaEvidenceType.XlMod, false),
            ("G:", ProFormaKey.Name, ProFormaEvidenceType.Gno, false),
            ("OBS:", ProFormaKey.Mass, ProFormaEvidenceType.Observed, false),
            ("FORMULA:", ProFormaKey.Formula, ProFormaEvidenceType.None, false),
            ("GLYCAN:", ProFormaKey.Glycan, ProFormaEvidenceType.None, false),
            ("INFO:", ProFormaKey.Info, ProFormaEvidenceType.None, false),
        };

        private static ProFormaDescriptor ParseDescriptor(string text)
        {
            foreach (var p in Prefixes)
            {
                if (text.StartsWith(p.Prefix, StringComparison.OrdinalIgnoreCase))
                {
                    string rest = text.Substring(p.Prefix.Length);
                    if (p.KeepPrefix)
                        return new ProFormaDescriptor(p.Key, p.Evidence, p.Prefix + rest);
                    if (p.Key == ProFormaKey.Name && IsMass(rest))
                        return new ProFormaDescriptor(ProFormaKey.Mass, p.Evidence, rest);
                    return new ProFormaDescriptor(p.Key, p.Evidence, rest);
                }
            }

            if (IsMass(text))
                return new ProFormaDescriptor(ProFormaKey.Mass, ProFormaEvidenceType.None, text);

            return new ProFormaDescriptor(ProFormaKey.Name, ProFormaEvidenceType.None, text);
        }

        private static bool IsMass(string text)
        {
            return text.Length > 1 && (text[0] == '+' || text[0] == '-')
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        private static IEnumerable<string> SplitTopLevel(string text, char separator)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '[' || c == '(' || c == '{') depth++;
                else if (c == ']' || c == ')' || c == '}') depth--;
                else if (c == separator && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }

        private static int FindClosing(string text, int open, char openChar, char closeChar)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == openChar) depth++;
                else if (text[i] == closeChar)
                {
                    depth--;
                    if (depth == 0)
                        return i;
                }
            }
            throw new ProFormaParseException($"Missing '{closeChar}' in '{text}'.");
        }
    }
}
