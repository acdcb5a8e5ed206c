/*
 * Represents a sequence tag: a tree of segments parsed from a tag string, plus the fragment masses
 * it was built from and a score. CreateTag parses the string through ParseTagString and an amino
 * acid provider. Matching calls are passed through to the root segment, which attaches this tag to
 * each match. Tags order by score alone.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TopDown.Interfaces;
using TopDown.InstrumentData;

namespace TopDown.SequenceTag
{
    [DebuggerDisplay("{SequenceString}")]
    public class Tag : System.IComparable<Tag>
    {
        private List<INeutralMassSummary> _fragmentsUsed;
        private ITagSegment _sequence;

        public Tag()
        {
            _fragmentsUsed = new List<INeutralMassSummary>();
            _sequence = null;
            Score = 0;
        }

        public Tag(Tag other)
        {
            // The fragment list is copied, but the segment tree is shared with the other tag.
            _fragmentsUsed = new List<INeutralMassSummary>(other._fragmentsUsed);
            _sequence = other._sequence;
            Score = other.Score;
        }

        /// <summary>
        /// Returns a new list on each read, with nulls dropped and duplicates removed, so changing
        /// it does not change the tag.
        /// </summary>
        public ICollection<INeutralMassSummary> FragmentsUsed { get { return _fragmentsUsed.Where(m => !(m is null)).Distinct().ToList(); } }

        public ITagSegment Sequence { get { return _sequence; } set { _sequence = value; } }

        public double Score { get; set; }

        /// <summary>
        /// Needs Sequence set first; the parameterless constructor leaves it null.
        /// </summary>
        public string SequenceString { get { return _sequence.ToTagString(); } }

        public void AddFragment(INeutralMassSummary massNode)
        {
            _fragmentsUsed.Add(massNode);
        }

        public void AddFragments(IEnumerable<INeutralMassSummary> massNodes)
        {
            _fragmentsUsed.AddRange(massNodes);
        }

        public IEnumerable<TagMatch> GetSequenceMatches(string sequenceString, bool canBeSubSequence = true)
        {
            return _sequence.GetSequenceMatches(sequenceString, this, canBeSubSequence);
        }

        public bool MatchesSequenceString(string sequenceString, bool canBeSubSequence = true)
        {
            return _sequence.MatchesSequenceString(sequenceString, canBeSubSequence);
        }

        public int CompareTo(Tag other)
        {
            return Score.CompareTo(other.Score);
        }

        public static Tag CreateTag(string tagString, IAminoAcidProvider aminoAcidProvider)
        {
            var tag = new Tag();
            tag._sequence = ParseTagString(tagString, aminoAcidProvider);
            return tag;
        }

        public static Tag CreateTag(string tagString, IAminoAcidProvider aminoAcidProvider, IEnumerable<INeutralMassSummary> massNodes)
        {
            var tag = CreateTag(tagString, aminoAcidProvider);
            // Replaces, rather than adds to, the fragment list.
            tag._fragmentsUsed = massNodes.ToList();
            return tag;
        }

        /// <summary>
        /// Recursive parser: letters become amino acid segments, several pieces in a row become a
        /// concatenation, and a bracketed group is parsed as one piece. Parentheses and square
        /// brackets behave alike. Example: A(BC)D parses to a concatenation of A, a concatenation
        /// of B and C, and D.
        /// </summary>
        private static ITagSegment ParseTagString(string tagString, IAminoAcidProvider aminoAcidProvider)
        {
            if(tagString == string.Empty) throw new System.FormatException("Not a valid tag string.");
            var segments = new List<ITagSegment>();
            for(int i = 0; i < tagString.Length; i++)
            {
                char c = tagString[i];
                if(char.IsLetter(c))
                {
                    ITagSegment aaSegment = new AminoAcidTagSegment(aminoAcidProvider.GetAminoAcid(c));
                    segments.Add(aaSegment);
                }
                else if(c == '|')
                {
                    // A '|' takes everything parsed so far as its left side and the whole rest of
                    // the string as its right, so it binds loosest and chains rightward: AB|C|D
                    // becomes Or(AB, Or(C, D)). A leading '|' throws.
                    if(segments.Count == 0) throw new System.FormatException("Not a valid tag string.");
                    ITagSegment concat;
                    if(segments.Count == 1) concat = segments[0];
                    else concat = new ConcatTagSegment(segments);
                    ITagSegment right = ParseTagString(tagString.Substring(i + 1), aminoAcidProvider);
                    ITagSegment orSegment = new OrTagSegment(new List<ITagSegment>(2) { concat, right });
                    segments = new List<ITagSegment>(1) { orSegment };
                    // The recursive call consumed the rest of the string, so the loop ends here.
                    i = tagString.Length;
                }
                else if(c == '(' || c == '[')
                {
                    int j = i;
                    char final = ')';
                    if(c == '(') final = ')';
                    else if(c == '[') final = ']';
                    int count = 1;
                    // Finds the closer that balances this opener, counting only nested brackets of
                    // the same kind; reaching the end unbalanced throws. An empty group such as ()
                    // also throws, because the empty inner string is rejected.
                    while(count > 0)
                    {
                        j++;
                        if(j >= tagString.Length) throw new System.FormatException("Not a valid tag string.");
                        char d = tagString[j];
                        if(d == final)
                        {
                            count--;
                        }
                        else if(d == c)
                        {
                            count++;
                        }
                    }
                    ITagSegment segment = ParseTagString(tagString.Substring(i + 1, j - i - 1), aminoAcidProvider);
                    segments.Add(segment);
                    i = j;
                }
                else
                {
                    // Any other character, including digits, spaces and a stray closer, is
                    // rejected.
                    throw new System.FormatException("Not a valid tag string.");
                }
            }
            if(segments.Count == 0) throw new System.FormatException("Not a valid tag string.");
            if(segments.Count == 1) return segments[0];
            return new ConcatTagSegment(segments);
        }
    }
}
