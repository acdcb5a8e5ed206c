/*
 * Gathers every tag match found in one candidate sequence, along with that sequence's gene id,
 * description and score. Matches are appended first. SetMatchingSequence then reads them to build
 * a display copy of the residues with each matched span wrapped in braces, so it must run after
 * all matches are added. MatchingTags derives the set of tags from the stored matches each time it
 * is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using TopDown.Interfaces;

namespace TopDown.SequenceTag
{
    public class SequenceTagHit : ISequenceTagHit
    {
        private List<TagMatch> _tagMatches;

        public int MatchingGeneId { get; set; }

        public DisplaySequence MatchingSequence { get; set; }

        public double Score { get; set; }

        public string Description { get; set; }
        
        public IEnumerable<Tag> MatchingTags { get { return _tagMatches.Select(m => m.Tag).Distinct(); } }

        public SequenceTagHit()
        {
            _tagMatches = new List<TagMatch>();
        }

        public void AddTagMatch(TagMatch tagMatch)
        {
            _tagMatches.Add(tagMatch);
        }

        public void AddTagMatches(IEnumerable<TagMatch> tagMatches)
        {
            _tagMatches.AddRange(tagMatches);
        }

        public void SetMatchingSequence(string resid)
        {
            MatchingSequence = new DisplaySequence();
            MatchingSequence.Resid = resid;
            string unformmatedSequence = resid;
            var format = new StringBuilder(resid);

            // Each pass rescans the already-braced string from the start, counting only letters,
            // so a match index that counts residues still lands right after earlier braces are in
            // place. Example: resid PEPTIDE with a match at index 2 of length 3 becomes PE{PTI}DE.
            foreach (var tagMatch in _tagMatches)
            {
                int tagIndex = tagMatch.Index;
                int matchLength = tagMatch.MatchedSubSequence.Length;

                int formatIndex = 0;
                int aminoAcidIndex = 0;
                while (aminoAcidIndex < tagIndex)
                {
                    if (char.IsLetter(unformmatedSequence[formatIndex]))
                    {
                        aminoAcidIndex++;
                    }
                    formatIndex++;
                }
                format.Insert(formatIndex, '{');
                unformmatedSequence = format.ToString();
                while (aminoAcidIndex < tagIndex + matchLength)
                {
                    if (char.IsLetter(unformmatedSequence[formatIndex]))
                    {
                        aminoAcidIndex++;
                    }
                    formatIndex++;
                }
                format.Insert(formatIndex, '}');
                unformmatedSequence = format.ToString();
            }
            MatchingSequence.Format = format.ToString();         
        }
    }
}
