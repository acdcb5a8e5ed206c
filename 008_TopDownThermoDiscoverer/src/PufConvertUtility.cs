using System.Collections.Generic;
using System.Linq;
using libPUF;
using ProSightPC.Shared;
using TopDown.Results;
using Target = TopDown.Target;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Turns the core's search targets and results into the PUF library's experiments and results.
    /// </summary>
    public static class PufConvertUtility
    {
        /// <summary>
        /// One experiment per target: its precursors as intact masses and its fragments, each
        /// filed under the mass type it carries.
        /// </summary>
        public static Experiment Convert(Target target, string source)
        {
            var experiment = new Experiment(target.Id, source);

            foreach (var precursor in target.Precursors)
                experiment.InstrumentData.addIntact(ToMassNode(precursor));
            foreach (var fragment in target.Fragments)
                experiment.InstrumentData.addFragment(ToMassNode(fragment));

            return experiment;
        }

        /// <summary>
        /// One hit list per fragment coverage (numbered from 1), one hit per candidate with its
        /// sequence, description and p and expectation scores.
        /// </summary>
        public static libPUF.Results Convert(IEnumerable<FragmentCoverage> fragmentCoverages, ISearchParameters searchParameters, Target target, IPtmGroupProvider ptmGroupProvider)
        {
            var results = new libPUF.Results();
            int hitListId = 1;

            foreach (var coverage in fragmentCoverages)
            {
                var hitList = new HitList(hitListId++);
                int hitId = 1;

                foreach (var hit in coverage.Hits)
                {
                    var proteoform = hit.Proteoform.Proteoform;
                    var isoform = proteoform.BiologicalProteoform.Isoform;
                    var pufHit = new StandardHit(hitId++, isoform.ProteinEntry.AccessionNumber + " " + isoform.ProteinEntry.Description)
                    {
                        BasicSeq = proteoform.Sequence,
                        Score = new Score()
                    };
                    pufHit.Score["p_score"] = hit.ProbabilityScore;
                    pufHit.Score["expected"] = hit.ExpectedValueScore;
                    hitList.Add(pufHit);
                }

                results.HitLists.Add(hitList);
            }

            return results;
        }

        /// <summary>
        /// One hit list of the sequence tag hits (numbered from 1): gene, description and score.
        /// </summary>
        public static libPUF.Results Convert(IEnumerable<SequenceTag.SequenceTagHit> sequenceTagHits, Target target)
        {
            var results = new libPUF.Results();
            var hitList = new HitList(1);
            int hitId = 1;

            foreach (var hit in sequenceTagHits)
            {
                hitList.Add(new libPUF.SequenceTagHit(hitId++, hit.Description)
                {
                    MatchingGeneID = hit.MatchingGeneId,
                    Score = hit.Score
                });
            }

            results.HitLists.Add(hitList);
            return results;
        }

        private static MassNode ToMassNode(InstrumentData.INeutralMassSummary neutralMass)
        {
            return neutralMass.MassType == MassType.Average
                ? new MassNode(0, 0, 0, neutralMass.Mass, neutralMass.Intensity)
                : new MassNode(0, 0, neutralMass.Mass, 0, neutralMass.Intensity);
        }
    }
}
