/*
 * Matches proteoform masses against inferred neutral masses and measures how often decoys match as
 * well. For each proteoform from the provider, Match picks the inferred mass with the smallest
 * absolute mass difference. The real match is kept only when it is within tolerance, while a decoy
 * built from the same proteoform is always kept. A second pass over the provider adds decoys up to
 * the configured minimum. The single-target search then scores each real match against all decoys
 * as a p-value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TopDown.Collections;
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.Search
{
    public class IntactMassTagSearch
    {
        private ICoreInformationProvider _coreInformationProvider;
        private ParallelOptions _parallelOptions;
        /// <summary>
        /// Lower bound on the decoy count used to size the second pass; 10000 unless given.
        /// </summary>
        private int _minNumDecoys;
        /// <summary>
        /// Separate locks let real-match and decoy additions proceed without waiting on each other.
        /// </summary>
        private object _padlockMatches = new object();
        private object _padlockDecoy = new object();
        public IntactMassTagSearch(ICoreInformationProvider coreInformationProvider, ParallelOptions parallelOptions = null, int minNumDecoys = 10000)
        {
            _coreInformationProvider = coreInformationProvider;
            _parallelOptions = parallelOptions;
            _minNumDecoys = minNumDecoys;
        }
        /// <summary>
        /// Returns one hit whose target carries scan number 0 and the given masses.
        /// </summary>
        public IntactMassTagHit Search(ICollection<IInferredNeutralMass> inferredNeutralMasses, Tolerance tolerance, IAmbiguousProteoformProvider ambiguousProteoformProvider, IDecoyAmbiguousProteoformFactory decoyAmbiguousProteoformFactory, IProgress<double> progress = null)
        {
            var matches = new List<MS1Match>();
            var decoyMatches = new List<MS1Match>();
            var count = 0;
            // The body may run concurrently under _parallelOptions, hence the locked adds and the
            // atomic increment. count ends as the number of proteoforms the provider yielded.
            ambiguousProteoformProvider.GetProteoforms().RunParallelOrSerialForEach(_parallelOptions, baseProteoform =>
            {
                    var bestMatch = Match(inferredNeutralMasses, baseProteoform);
                    var inferredMass = bestMatch.InferedMass;
                    // A return of 0 from IsWithinTolerance is the kept case. The check uses the
                    // proteoform's mass of the same MassType as the chosen inferred mass.
                    if (tolerance.IsWithinTolerance(bestMatch.Proteoform.GetMass(inferredMass.MassType), inferredMass.Mass) == 0)
                    {
                        lock(_padlockMatches) matches.Add(bestMatch);
                    }
                    // A decoy match is recorded whether or not the real match passed, so the first
                    // pass yields exactly count decoy matches.
                    var decoyProteoform = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);
                    var decoyBestMatch = Match(inferredNeutralMasses, decoyProteoform);
                    lock(_padlockDecoy) decoyMatches.Add(decoyBestMatch);
                Interlocked.Increment(ref count);
            });

            // Example: 3000 proteoforms and a minimum of 10000 give ceil(3.33) = 4 runs. The
            // second pass then adds 4 × 3000 = 12000 decoys to the first 3000, for 15000. With
            // 10000 or more proteoforms the result is 1 and only first-pass decoys are used.
            var decoyRunsRequired = (int)Math.Ceiling((double)_minNumDecoys / count);
            if (decoyRunsRequired > 1)
            {
                // Enumerates the provider a second time, so it relies on GetProteoforms yielding
                // the proteoforms again.
                ambiguousProteoformProvider.GetProteoforms().RunParallelOrSerialForEach(_parallelOptions, baseProteoform =>
                {
                    for (int i = 0; i < decoyRunsRequired; i++)
                    {
                        var decoyProteoform = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);
                        var decoyBestMatch = Match(inferredNeutralMasses, decoyProteoform);
                        lock(_padlockDecoy) decoyMatches.Add(decoyBestMatch);
                    }
                });
            }

            // Runs only after both passes, so each p-value counts every decoy collected.
            foreach (var match in matches)
            {
                // Lower scores are better, so decoys with a score at least as good (as low) fill
                // the numerator. Adding one on both sides keeps the p-value above zero: 9 of 99
                // decoys gives 10 / 100 = 0.1.
                match.PValue = (decoyMatches.Count(d => d.Score <= match.Score) + 1.0) / (decoyMatches.Count + 1);
            }

            return new IntactMassTagHit(matches, decoyMatches, new IntactMassTagTarget(0, inferredNeutralMasses));
        }
        /// <summary>
        /// Because this method uses yield return, nothing runs until the result is first
        /// enumerated. All searching then finishes before the first hit is produced.
        /// </summary>
        public IEnumerable<IntactMassTagHit> Search(IList<IntactMassTagTarget> targets, Tolerance tolerance, IAmbiguousProteoformProvider ambiguousProteoformProvider, IDecoyAmbiguousProteoformFactory decoyAmbiguousProteoformFactory, IProgress<double> progress = null)
        {
            var matches = new MultiValueDictionary<IntactMassTagTarget, MS1Match>();
            var decoyMatches = new MultiValueDictionary<IntactMassTagTarget, MS1Match>();
            var count = 0;
            ambiguousProteoformProvider.GetProteoforms().RunParallelOrSerialForEach(_parallelOptions, baseProteoform =>
            {
                // One decoy per proteoform is built before the target loop and shared by all
                // targets, so every target's decoy scores come from the same decoy proteoforms.
                var decoyProteoform = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);
                foreach(var target in targets)
                {
                    var bestMatch = Match(target.Masses, baseProteoform);
                    var inferredMass = bestMatch.InferedMass;
                    // A single proteoform can add a real match to several targets, at most one per
                    // target.
                    if (tolerance.IsWithinTolerance(bestMatch.Proteoform.GetMass(inferredMass.MassType), inferredMass.Mass) == 0)
                    {
                        lock(_padlockMatches) matches.Add(target, bestMatch);
                    }
                    var decoyBestMatch = Match(target.Masses, decoyProteoform);
                    lock(_padlockDecoy) decoyMatches.Add(target, decoyBestMatch);
                }
                Interlocked.Increment(ref count);
            });
            // Sized from the proteoform count alone, as in the single-target search. Each extra
            // run adds one decoy match per target.
            var decoyRunsRequired = (int)Math.Ceiling((double)_minNumDecoys / count);
            if(decoyRunsRequired > 1)
            {
                ambiguousProteoformProvider.GetProteoforms().RunParallelOrSerialForEach(_parallelOptions, baseProteoform =>
                {
                    for (int i = 0; i < decoyRunsRequired; i++)
                    {
                        var decoyProteoform = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);
                        foreach (var target in targets)
                        {
                            var decoyBestMatch = Match(target.Masses, decoyProteoform);
                            lock(_padlockDecoy) decoyMatches.Add(target, decoyBestMatch);
                        }
                    }
                });
            }
            foreach(var target in targets)
            {
                // Hits come out in target-list order, and each copies the dictionary's values into
                // new lists.
                yield return new IntactMassTagHit(matches[target].ToList(), decoyMatches[target].ToList(), target);
            }
        }

        private MS1Match Match(ICollection<IInferredNeutralMass> inferredNeutralMasses, IAmbiguousProteoform baseProteoform)
        {
            // Scores every inferred mass against the proteoform and takes the one with the lowest
            // score. GetScore then runs once more for the winner to store its score.
            var closestMass = inferredNeutralMasses.FirstWithMin(i => GetScore(i, baseProteoform));
            return new MS1Match(closestMass, baseProteoform, GetScore(closestMass, baseProteoform));
        }

        /// <summary>
        /// Absolute value of the Difference that ProteomicsUtility.GetMassDifference reports
        /// between the proteoform's mass, in this inferred mass's MassType, and the inferred mass.
        /// Zero means an exact match and lower means closer.
        /// </summary>
        private double GetScore(IInferredNeutralMass mass, IAmbiguousProteoform ambiguousProteoform)
            => Math.Abs(ProteomicsUtility.GetMassDifference(ambiguousProteoform.GetMass(mass.MassType), mass.Mass).Difference);

        /// <summary>
        /// Pairs one target with its real and decoy matches and exposes both lists as read-only
        /// collections.
        /// </summary>
        public class IntactMassTagHit
        {
            private List<MS1Match> _realMatches;
            private List<MS1Match> _decoyMatches;
            public IntactMassTagHit(List<MS1Match> realMatches, List<MS1Match> decoyMatches, IntactMassTagTarget target)
            {
                _realMatches = realMatches;
                _decoyMatches = decoyMatches;
                Target = target;
            }
            public IReadOnlyCollection<MS1Match> RealMatches => _realMatches;
            public IReadOnlyCollection<MS1Match> DecoyMatches => _decoyMatches;
            public IntactMassTagTarget Target { get; }
        }
        public class MS1Match
        {
            public MS1Match(IInferredNeutralMass inferredMass, IAmbiguousProteoform proteoform, double score)
            {
                InferedMass = inferredMass;
                Proteoform = proteoform;
                Score = score;
            }
            public IInferredNeutralMass InferedMass { get; }
            public IAmbiguousProteoform Proteoform { get; }
            public double Score { get; }
            /// <summary>
            /// Stays at the default 0 until the single-target search assigns it after all decoys
            /// are collected.
            /// </summary>
            public double PValue { get; set; }
        }
        /// <summary>
        /// Groups a scan number with the inferred masses to match against; the single-target search
        /// uses scan number 0.
        /// </summary>
        public class IntactMassTagTarget
        {
            public IntactMassTagTarget(int scanNumber, ICollection<IInferredNeutralMass> masses)
            {
                ScanNumber = scanNumber;
                Masses = masses;
            }
            public int ScanNumber { get; }
            public ICollection<IInferredNeutralMass> Masses { get; }
        }
    }
}
