/*
 * Records where a tag matched a sequence: the start index, the matched text and the tag.
 */
using System.Linq;

namespace TopDown.SequenceTag
{
    public class TagMatch
    {
        private int _index;
        private string _matchedSubSequence;
        private Tag _tag;

        public TagMatch(int index, string matchedSubSequence, Tag tag)
        {
            _index = index;
            _matchedSubSequence = matchedSubSequence;
            _tag = tag;
        }

        public int Index { get { return _index; } set { _index = value; } }

        public string MatchedSubSequence { get { return _matchedSubSequence; } set { _matchedSubSequence = value; } }

        public Tag Tag { get { return _tag; } set { _tag = value; } }

        /// <summary>
        /// Maps a match found in the reversed sequence back to the forward one: length 10, index 2,
        /// text ABC gives index 5, text CBA.
        /// </summary>
        public void Reverse(string fullSequence)
        {
            _index = fullSequence.Length - _index - _matchedSubSequence.Length;
            _matchedSubSequence = new string(_matchedSubSequence.Reverse().ToArray());
        }
    }
}
