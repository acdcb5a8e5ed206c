/*
 * Contract for a parsed tag piece: render it as pattern text, find or test its matches in a
 * sequence, and list its possible masses.
 */
using System.Collections.Generic;

namespace TopDown.SequenceTag
{
    public interface ITagSegment
    {
        string ToTagString(bool parens = false);
        IEnumerable<TagMatch> GetSequenceMatches(string sequenceString, Tag tag, bool canBeSubSequence = true);
        bool MatchesSequenceString(string sequenceString, bool canBeSubSequence = true);
        IEnumerable<double> GetPossibleMasses(MassType massType);
    }
}
