/*
 * Scores candidate protein sequences by how well a set of tags occurs in them. Run searches every
 * candidate from the provider in parallel, keeps those whose score reaches MinimumScore, and
 * returns the best MaxHits by score. RunSingleCandidate applies the same scoring to one given
 * sequence without a provider. Each tag is matched against the sequence read both forwards and
 * backwards, and each match is scored from a table of per-residue frequencies.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TopDown.Interfaces;
using TopDown.InstrumentData;
using TopDown.Database;
using TopDown.Search;
using System;

namespace TopDown.SequenceTag
{
    public class SequenceTagSearch
    {
        private readonly IDictionary<char, double> _aminoAcidFrequencies;

        /// <summary>
        /// MaxHits starts at 100. MinimumScore starts at 0, and scores are never negative, so every
        /// candidate with at least one match is kept unless MinimumScore is raised.
        /// </summary>
        public SequenceTagSearch(IEnumerable<Tag> tags, ICandidateProteoformProvider candidateProteoformProvider)
        {
            Tags = tags;
            CandidateProteoformProvider = candidateProteoformProvider;
            _aminoAcidFrequencies = GetAminoAcidFrequencies();
            MaxHits = 100;
        }

        /// <summary>
        /// Tags are keyed by their tag string, so two tags with the same string make ToDictionary
        /// throw. A null or empty tag set yields null. No provider is needed because the
        /// single-candidate path never reads it.
        /// </summary>
        public static SequenceTagHit RunSingleCandidate(IEnumerable<Tag> tags, string sequence, int geneId, string sequenceDescription)
        {
            if(tags == null) return null;
            IList<Tag> tagList = tags.ToList();
            var tagStringDict = tagList.ToDictionary(t => t.SequenceString, t => t);
            if(tagStringDict.Count == 0) return null;
            var search = new SequenceTagSearch(tagList, null);
            return search.SearchTagsSingleCandidate(tagStringDict, sequence, geneId, sequenceDescription);
        }

        public int Id { get; set; }
        public string Comment { get; set; }
        public double MinimumScore { get; set; }
        public double MinimumTagSize { get; set; }
        public int MaxHits { get; set; }
        public IEnumerable<Tag> Tags { get; }
        public ICandidateProteoformProvider CandidateProteoformProvider { get; }

        /// <summary>
        /// Letter-to-frequency table read by ScoreMatch; a matched letter not listed here makes the
        /// lookup throw KeyNotFoundException.
        /// </summary>
        private IDictionary<char, double> GetAminoAcidFrequencies()
        {
            var dict = new Dictionary<char, double>();
            dict.Add('A', .08300);
            dict.Add('C', .01615);
            dict.Add('D', .05300);
            dict.Add('E', .06200);
            dict.Add('F', .03900);
            dict.Add('G', .07200);
            dict.Add('H', .02200);
            dict.Add('I', .05200);
            dict.Add('K', .05415);
            dict.Add('L', .09000);
            dict.Add('M', .02400);
            dict.Add('N', .04400);
            dict.Add('P', .05100);
            dict.Add('Q', .04000);
            dict.Add('R', .05700);
            dict.Add('S', .06900);
            dict.Add('T', .05800);
            dict.Add('W', .01300);
            dict.Add('V', .06600);
            dict.Add('Y', .03200);
            dict.Add('O', .00285);
            dict.Add('U', .00085);
            return dict;
        }

        public IEnumerable<SequenceTagHit> Run()
        {
            List<SequenceTagHit> hits = new List<SequenceTagHit>(MaxHits * 2);
            if(Tags == null) return hits;
            var tagStringDict = Tags.ToList().ToDictionary(t => t.SequenceString, t => t);
            if(tagStringDict.Count == 0) return hits;
            foreach (var hit in SearchTags(tagStringDict))
            {
                hits.Add(hit);
                if (hits.Count >= MaxHits * 2)
                {
                    hits.Sort((h, i) => i.Score.CompareTo(h.Score));
                }
            }
            // SearchTags returns hits in no fixed order, so the final ranking is done here:
            // highest score first, cut to MaxHits.
            return hits.OrderByDescending(h => h.Score).Take(MaxHits).ToList();
        }

        /// <summary>
        /// Candidates are searched in parallel and ConcurrentBag takes adds from many threads.
        /// Parallel.ForEach blocks until all workers finish, so the bag is complete when returned.
        /// </summary>
        private IEnumerable<SequenceTagHit> SearchTags(Dictionary<string, Tag> tagStringToTag)
        {
            var hits = new ConcurrentBag<SequenceTagHit>();
            Parallel.ForEach(CandidateProteoformProvider.GetCandidates(), candidateProteoform =>
            {
                string sequence = candidateProteoform.Proteoform.Sequence;
                // The gene id and description come from the proteoform's isoform.
                var hit = SearchTagsSingleCandidate(tagStringToTag, sequence, candidateProteoform.Proteoform.BiologicalProteoform.Isoform.Id, candidateProteoform.Proteoform.BiologicalProteoform.Isoform.Description);
                if(hit != null)
                {
                    hits.Add(hit);
                }
            });
            return hits;
        }

        /// <summary>
        /// A tag adds only its single best match score to the hit, however often it matches, and
        /// the hit score is the sum over tags. All matches are still stored for display. The hit is
        /// created on the first match, so a candidate with no match, or with a total below
        /// MinimumScore, gives null.
        /// </summary>
        private SequenceTagHit SearchTagsSingleCandidate(Dictionary<string, Tag> tagStringToTag, string sequence, int geneId, string sequenceDescription)
        {
            string candidateSequence = sequence;
            string reversedCandidate = new String(candidateSequence.Reverse().ToArray());
            int candidateLength = candidateSequence.Length;
            SequenceTagHit hit = null;
            foreach(var tag in tagStringToTag.Values)
            {
                double bestScore = 0;
                foreach(var tagMatch in tag.GetSequenceMatches(candidateSequence))
                {
                    if(hit == null)
                    {
                        hit = new SequenceTagHit() { MatchingGeneId = geneId, Description = sequenceDescription, Score = 0 };
                    }
                    hit.AddTagMatch(tagMatch);
                    var score = ScoreMatch(tagMatch.MatchedSubSequence, candidateLength);
                    if(score > bestScore) bestScore = score;
                }
                foreach(var tagMatch in tag.GetSequenceMatches(reversedCandidate))
                {
                    if(hit == null)
                    {
                        hit = new SequenceTagHit() { MatchingGeneId = geneId, Description = sequenceDescription, Score = 0 };
                    }
                    // Matches found in the reversed string are mapped back to forward positions
                    // before storing, e.g. in a 7-residue sequence a reversed match at index 1 of
                    // length 3 becomes forward index 3.
                    tagMatch.Reverse(reversedCandidate);
                    hit.AddTagMatch(tagMatch);
                    var score = ScoreMatch(tagMatch.MatchedSubSequence, candidateLength);
                    if(score > bestScore) bestScore = score;
                }
                if (hit != null) hit.Score += bestScore;
            }
            if (hit != null && hit.Score >= MinimumScore)
            {
                hit.SetMatchingSequence(candidateSequence);
                return hit;
            }
            return null;
        }

        /// <summary>
        /// Score is minus the log of the product of residue frequencies, so longer and rarer
        /// matches score higher; e.g. two residues with frequencies 0.1 and 0.05 give -ln(0.005) ≈
        /// 5.3.
        /// </summary>
        private double ScoreMatch(string sequence, int candidateLength)
        {
            return -Math.Log(sequence.Aggregate(1.0, (s, c) => s * _aminoAcidFrequencies[c]));
        }

        /// <summary>
        /// Yields, for each candidate position and each tag position holding the same character,
        /// the longest run the two strings share from there, with both start positions and its
        /// length. Example: candidate ABC and tag BC give BC at candidate 1, tag 0, length 2, then
        /// C at candidate 2, tag 1.
        /// </summary>
        private static IEnumerable<SubString> FindAllMaximalSharedSubStrings(string candidate, string tag)
        {
            for (int i = 0; i < candidate.Length; i++)
            {
                //find shared start
                for (int j = 0; j < tag.Length; j++)
                {
                    if (candidate[i] == tag[j])
                    {
                        //create sub string, look for longest extention
                        int offset = 1;
                        var builder = new StringBuilder(candidate[i].ToString());
                        while (((i + offset) < candidate.Length) && (j + offset) < tag.Length && candidate[i + offset] == tag[j + offset])
                        {
                            builder.Append(candidate[i + offset]);
                            offset++;
                        }
                        yield return new SubString(builder.ToString(), i, j, offset);
                        //skip tag characters that were found in substring
                        j += offset;
                    }
                }
            }
        }
    }
}
