/*
 * Base for tag segments: each subclass supplies its pattern text, which is run as a .NET regular
 * expression to find matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TopDown.SequenceTag
{
    public abstract class TagSegment : ITagSegment
    {
        public abstract string ToTagString(bool parens = false);

        public IEnumerable<TagMatch> GetSequenceMatches(string sequenceString, Tag tag, bool canBeSubSequence = true)
        {
            string pattern = ToTagString(true);
            // When the tag must cover the whole sequence, the pattern is anchored at both ends.
            if (!canBeSubSequence) pattern = @"^" + pattern + @"$";
            Match match = Regex.Match(sequenceString, pattern);
            // NextMatch resumes after the previous match, so matches come left to right and do not
            // overlap.
            while(match.Success)
            {
                Group g = match.Groups[0];
                yield return new TagMatch(g.Index, g.Value, tag);
                match = match.NextMatch();
            }
        }

        public bool MatchesSequenceString(string sequenceString, bool canBeSubSequence = true)
        {
            return GetSequenceMatches(sequenceString, null, canBeSubSequence).Any();
        }

        public abstract IEnumerable<double> GetPossibleMasses(MassType massType);
    }
}
