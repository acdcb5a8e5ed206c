/*
 * Enumerates combinations of candidate modifications for one protein sequence, turns them into
 * candidate proteoforms, and scores how much extra fragment coverage each candidate explains
 * compared with a baseline. The usual sequence is GenerateCandidates followed by
 * MineModifications. GenerateCandidates recursively builds mass-bounded modification lists,
 * removes duplicates and builds candidates from them. MineModifications matches the baseline
 * (sequence plus the constructor's known modifications) and then every candidate against the same
 * experimental target, in parallel. It compares per-residue coverage from WeighEvidence and adds a
 * Bayes score from a prior built by CreateModel. Constructor fields are shared by all calls, and
 * each MineModifications call overwrites OriginalHit.
 */
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.BasicSearch.NewSearchRunner;
using TopDown.Search.Scoring.Bayes;
using TopDownProteomics.Proteomics;
using TopDown.Results;
using TopDown.Proteomics;
using TopDown.SpectralProcessing;
using TopDownProteomics.Chemistry;
using TopDown.Tools;
using TopDownProteomics;
using MathNet.Numerics.Distributions;
using IIonType = TopDown.MassSpectrometry.IIonType;


namespace TopDown.Search.ModLocalizer

{
    /// <summary>
    /// Mines modifications for an experimental T.D. hit.
    /// </summary>
    public class ModMiner
    {

        /// <summary>
        /// Holds the baseline hit from the most recent MineModifications call and is null before
        /// the first one; every parallel candidate iteration reads it for penalties and the Bayes
        /// update.
        /// </summary>
        public IHit OriginalHit;
        private ITolerance _fragmentTolerance;
        private int _maxMods;
        private double _minModMass;
        private double _maxModMass;
        private string _proteinSequence;
        private IList<IIonType> _ionTypes;
        private double _precursorMass;
        private MassType _precursorMassType;
        /// <summary>
        /// Experimental fragment masses that the instance GetTarget turns into shifted fragments.
        /// </summary>
        private ICollection<IInferredNeutralMass> _inferredMasses;
        private int _topN;
        /// <summary>
        /// Known modifications, possibly null; every method that reads it substitutes an empty list
        /// for null.
        /// </summary>
        private IList<IIndexedModificationIdentifier> _modList;
        /// <summary>
        /// Strict upper bound on the summed average delta mass of a modification combination.
        /// </summary>
        private double _allowableDeltaM;


        public ModMiner(ITolerance fragmentTolerance, int maxMods, double minModMass, double maxModMass, ICollection<IInferredNeutralMass> inferredMasses, string proteinSequence, IList<IIonType> ionTypes, double precursorMass, MassType precursorMassType, int topN = 3, IList<IIndexedModificationIdentifier> knownModifications = null, double allowableDeltaM = 100)
        {
            _fragmentTolerance = fragmentTolerance;
            // Each recursion step appends two entries, the same modification at index 0 and at the
            // last index, so the cap counts entries rather than modifications. Known modifications
            // are added on top. With maxMods 2 and one known mod the cap is 5: lists grow 1, 3, 5,
            // and at 5 the recursion stops, so two new modifications fit.
            _maxMods = maxMods * 2;
            if (knownModifications != null)
                _maxMods += knownModifications.Count;
            _minModMass = minModMass;
            _maxModMass = maxModMass;
            _inferredMasses = inferredMasses;
            _proteinSequence = proteinSequence;
            _ionTypes = ionTypes;
            _precursorMass = precursorMass;
            _precursorMassType = precursorMassType;
            _topN = topN;
            _modList = knownModifications;
            _allowableDeltaM = allowableDeltaM;
            
        }

        /// <summary>
        /// Returns an empty list, never null, when possibleMods is null or when the known list
        /// already reaches the cap, because the generator then returns null and so does the
        /// candidate builder.
        /// </summary>
        public List<ICandidateProteoform> GenerateCandidates(ICoreInformationProvider coreInformationProvider, IList<IModification> possibleMods = null)
        {
            IList<IIndexedModificationIdentifier> modList = _modList ?? new List<IIndexedModificationIdentifier>();

            List<ICandidateProteoform> candidateList = new List<ICandidateProteoform>();

            if (possibleMods != null)
            {
                List<Tuple<double, List<IIndexedModificationIdentifier>>> foundModCombos = RecursiveModificationCombinationsGenerator(modList, possibleMods, coreInformationProvider);


                candidateList = CandidateGenerationFromExistingModCombos(modList, foundModCombos, possibleMods, coreInformationProvider);
            }

            return ( candidateList != null ? candidateList : new List<ICandidateProteoform>());
        }


        /// <summary>
        /// Same flow with a caller-supplied base list, but the cap in _maxMods still includes the
        /// count of the constructor's known modifications.
        /// </summary>
        public List<ICandidateProteoform> GenerateCandidates(ICoreInformationProvider coreInformationProvider, IList<IIndexedModificationIdentifier> modList, IList<IModification> possibleMods = null)
        {
            if (modList == null)
                modList = new List<IIndexedModificationIdentifier>();

            List<ICandidateProteoform> candidateList = new List<ICandidateProteoform>();

            if (possibleMods != null)
            {
                List<Tuple<double, List<IIndexedModificationIdentifier>>> foundModCombos = RecursiveModificationCombinationsGenerator(modList, possibleMods, coreInformationProvider);


                candidateList = CandidateGenerationFromExistingModCombos(modList, foundModCombos, possibleMods, coreInformationProvider);
            }

            return (candidateList != null ? candidateList : new List<ICandidateProteoform>());
        }


        public List<ScoredMod> MineModifications(ICoreInformationProvider coreInformationProvider, List<ICandidateProteoform> candidateList, IList<IModification> possibleMods = null, IEnumerable<IModification> fixedMods = null)
        {
            // A null or empty candidate list returns an empty result before any matching, so
            // OriginalHit is left unchanged in that case.
            if (!candidateList.IsNotNullAndAny())
                return new List<ScoredMod>(0);

            IList <IIndexedModificationIdentifier> modList = _modList ?? new List<IIndexedModificationIdentifier>();
            // The target is rebuilt from constructor data on every call and shared, unchanged, by
            // the baseline match and all candidate matches.
            IMatcherTargetInfo target = GetTarget(coreInformationProvider);

            return MineModifications(coreInformationProvider, modList, target, possibleMods, candidateList);
        }

        private IndexedModificationIdentifier GetIndexedModification(int unimodId, int index)
        {
            // Builds a Unimod-sourced identifier from a numeric id; both overloads pass 1 as the
            // third argument.
            return new IndexedModificationIdentifier(new ModificationIdentifier("Unimod", unimodId), index, 1);
        }
        private IndexedModificationIdentifier GetIndexedModification(IModification mod, int index)
        {
            return new IndexedModificationIdentifier(mod, index, 1);
        }


        /// <summary>
        /// Matches the baseline first, because its coverage becomes the per-residue penalty and its
        /// match count feeds every candidate's Bayes update. Only after that does it score all
        /// candidates in parallel.
        /// </summary>
        private List<ScoredMod> MineModifications(ICoreInformationProvider coreInformationProvider, IList<IIndexedModificationIdentifier> modList, IMatcherTargetInfo target, IList<IModification> possibleMods, List<ICandidateProteoform> candidateList)
        {
            ICandidateProteoform originalCandidate = GetCandidateProteoform(coreInformationProvider, modList);
            OriginalHit = Match(coreInformationProvider, target, originalCandidate);

            // Per-residue N and C coverage of the baseline; subtracting it later leaves only the
            // coverage a candidate gains.
            int[,] scorePenalties = WeighEvidence(_proteinSequence.Length, OriginalHit);

            // The ion-type count is the sum of N- and C-terminal types. Average throws on an empty
            // sequence, so the target must have at least one shifted fragment.
            NormalNormalBayesModel priorModel = CreateModel(candidateList, target.ShiftedFragments.NTerminalIonTypes.Length + target.ShiftedFragments.CTerminalIonTypes.Length, target.ShiftedFragments.OriginalFragments.Count, target.ShiftedFragments.GetShiftedFragments().Average(f => f.ShiftedMass));



            // A concurrent bag because Parallel.ForEach adds from several threads at once.
            ConcurrentBag<ScoredMod> jScoredMods = new ConcurrentBag<ScoredMod>();

            if (candidateList != null)
            {
                Parallel.ForEach(candidateList, candidate =>
                {
                    // Row 0 holds the residue index and value of the best net score, row 1 the
                    // same for the best gross score. The -1 index and -999 value seeds let the
                    // first residue win as long as its scores exceed -999.
                    int[,] topNet = new int[,] { { -1, -999 }, { -1, -999 } };
                    // Allocated per iteration so parallel iterations never write to a shared
                    // array; column 1 gets gross coverage, column 0 net coverage.
                    int[,] combos = new int[_proteinSequence.Length, 2];
                    IHit hit = Match(coreInformationProvider, target, candidate);
                    int[,] matchEvidence = WeighEvidence(_proteinSequence.Length, hit);

                    // get net positive indices
                    for (int i = 0; i < _proteinSequence.Length; i++)
                    {
                        // Gross is the number of matched fragments covering residue i from either
                        // terminus; net is gross minus the baseline's coverage there. Example:
                        // candidate 6 and baseline 4 give gross 6, net 2.
                        combos[i, 1] = matchEvidence[i, 0] + matchEvidence[i, 1];
                        combos[i, 0] = combos[i, 1] - (scorePenalties[i, 0] + scorePenalties[i, 1]);

                        // A strictly better net also moves the gross pick if gross ties or beats
                        // it. A strictly better gross alone moves the net index only when net
                        // ties. Trace: residue 0 with net 2 and gross 5, then residue 1 with net 2
                        // and gross 7, ends with both Neti and Grossi at 1.
                        if (combos[i, 0] > topNet[0, 1])
                        {
                            topNet[0, 1] = combos[i, 0];
                            topNet[0, 0] = i;

                            if (combos[i, 1] >= topNet[1, 1])
                            {
                                topNet[1, 1] = combos[i, 1];
                                topNet[1, 0] = i;
                            }
                        }
                        else if (combos[i, 1] > topNet[1, 1])
                        {
                            topNet[1, 1] = combos[i, 1];
                            topNet[1, 0] = i;

                            if (combos[i, 0] == topNet[0, 1])
                            {
                                topNet[0, 1] = combos[i, 0];
                                topNet[0, 0] = i;
                            }
                        }
                    }

                    // update evidence
                    NormalNormalBayesModel updatedModel = priorModel.GetUpdatedModel((OriginalHit.MatchedTheoreticalFragmentsCount + topNet[1, 1]), priorModel.StDev);

                    // The posterior is updated with the baseline match count plus the best gross
                    // coverage, keeping the prior's standard deviation; BayesScore compares
                    // posterior with prior.
                    ScoredMod scoredMod1 = new ScoredMod
                    {
                        Net = topNet[0, 1],
                        Neti = topNet[0, 0],
                        Gross = topNet[1, 1],
                        Grossi = topNet[1, 0],
                        Hit = hit,
                        UnmodifiedHit = OriginalHit,
                        AllScores = combos,
                        BayesScore = updatedModel.CalculateScore(priorModel),
                        Prior = priorModel,
                        Post = updatedModel
                    };

                    // Adds one entry per candidate, even when the candidate's hit matched nothing.
                    jScoredMods.Add(scoredMod1);
                });
            }

            // Enumeration order of the bag does not follow candidateList, so the returned list is
            // not in input order.
            List<ScoredMod> scoredMods = new List<ScoredMod>();
            foreach(ScoredMod scoredMod in jScoredMods)
            {
                List<IIndexedModificationIdentifier> foundMods = new List<IIndexedModificationIdentifier>();
                if (scoredMod.Hit != null && scoredMod.Hit.Proteoform.Proteoform.Modifications!= null)
                {
                    foreach (IIndexedModificationIdentifier modId in scoredMod.Hit.Proteoform.Proteoform.Modifications)
                    {
                        foundMods.Add(GetIndexedModification(modId.ModificationId, modId.Index));
                    }
                }

                scoredMods.Add(scoredMod);
            }

            return scoredMods;
        }
        
        /// <summary>
        /// Returns null rather than an empty list when possibleMods is null.
        /// </summary>
        private List<ICandidateProteoform> CandidateGeneration(IList<IIndexedModificationIdentifier> modList, IList<IModification> possibleMods, ICoreInformationProvider informationProvider)
        {
            if (possibleMods == null)
                return null;

            return RecursiveCandidateGenerator(modList, possibleMods, informationProvider);
        }

        /// <summary>
        /// Works depth first. For each possible mod it copies the current list and sums the new
        /// mod's average mass with existing mods. When the total is under the cutoff, it appends
        /// the mod at both ends, builds a candidate and recurses. Example with mods of 42 and 80
        /// and cutoff 100 yields {42}, {42,42} and {80}. Recursion ends at _maxMods, which also
        /// bounds runs of negative masses the cutoff cannot stop.
        /// </summary>
        private List<ICandidateProteoform> RecursiveCandidateGenerator(IList<IIndexedModificationIdentifier> modList, IList<IModification> possibleMods, ICoreInformationProvider informationProvider)
        {
            if (modList.Count >= _maxMods)
                return null;

            List<ICandidateProteoform> candidates = new List<ICandidateProteoform>();
            for (int i = 0; i < possibleMods.Count; i++)
            {
                // combine the list of possible array with the new mod
                List<IIndexedModificationIdentifier> newModList = new List<IIndexedModificationIdentifier>();

                double massUnderConsideration = possibleMods[i].GetDeltaMass(MassType.Average);
                foreach (IIndexedModificationIdentifier mod in modList)
                {
                    newModList.Add(mod);
                    // Mods at the last index are left out of the sum so each pair is counted once,
                    // through its index-0 copy. For a one-residue sequence index 0 is also the
                    // last index, so no existing mod counts.
                    if (mod.Index != _proteinSequence.Length -1)
                        massUnderConsideration += informationProvider.GetModification(mod).GetDeltaMass(MassType.Average);
                }
                
                double cutoff = _allowableDeltaM;
                // Only an upper bound is checked; large negative totals always pass.
                if (massUnderConsideration < cutoff)
                {
                    // add the new modification
                    // add an Nterm mod to the front
                    newModList.Add(GetIndexedModification(possibleMods[i], 0));
                    // add a Cterm mod to end
                    newModList.Add(GetIndexedModification(possibleMods[i], _proteinSequence.Length-1));

                    // create candidate
                    var newCandidate = GetCandidateProteoform(informationProvider, newModList);
                    // add it to the list to be returned
                    candidates.Add(newCandidate);

                    // recurse
                    var returnList = RecursiveCandidateGenerator(newModList, possibleMods, informationProvider);
                    // A null return means the cap was reached, and an empty one means no mod fit,
                    // so neither adds anything.
                    if (returnList != null && returnList.Count > 0)
                        candidates.AddRange(returnList);
                }
            }
            return candidates;
        }

        /// <summary>
        /// Groups combinations by total mass, removes lists that hold the same mods at the same
        /// positions in any order, and builds candidates from the survivors. Returns null when
        /// either input is null.
        /// </summary>
        private List<ICandidateProteoform> CandidateGenerationFromExistingModCombos(IList<IIndexedModificationIdentifier> modList, List<Tuple<double, List<IIndexedModificationIdentifier>>> modCombos, IList<IModification> possibleMods, ICoreInformationProvider informationProvider)
        {
            if (possibleMods == null || modCombos == null)
                return null;

            List<ICandidateProteoform> candidates = new List<ICandidateProteoform>();
            // Fixed 10 Da tolerance, used below to compare each combination's total mass against
            // zero.
            Tolerance mzTolerance = Tolerance.Create(10, MassUnit.Da);

            // Sorting first means dictionary keys are inserted in ascending mass.
            modCombos = modCombos.OrderBy(x => x.Item1).ToList();

            // hash all of the items so we can condense them to remove duplicates
            List<Tuple<double, List<IIndexedModificationIdentifier>>> condensedModCombos = new List<Tuple<double, List<IIndexedModificationIdentifier>>>();

            // this gets us a list of lists that corresponds to the original mass
            Dictionary<double, List<List<IIndexedModificationIdentifier>>> groupModCombos = new Dictionary<double, List<List<IIndexedModificationIdentifier>>>();
            // Keys are compared as exact doubles, so totals that differ only by rounding from a
            // different addition order fall into separate groups.
            foreach (Tuple<double, List<IIndexedModificationIdentifier>> comboList in modCombos)
            {
                if (!groupModCombos.ContainsKey(comboList.Item1))
                    groupModCombos.Add(comboList.Item1, new List<List<IIndexedModificationIdentifier>>() { comboList.Item2 });
                else
                    groupModCombos[comboList.Item1].Add(comboList.Item2);
            }


            // take each grouping and combine the hashed duplicates
            foreach (KeyValuePair<double, List<List<IIndexedModificationIdentifier>>> massGrouping in groupModCombos)
            {
                List<Tuple<string, double, List<IIndexedModificationIdentifier>>> condensedModMatch = new List<Tuple<string, double, List<IIndexedModificationIdentifier>>>();


                // order by position then mod id
                foreach (var modList2 in massGrouping.Value)
                {


                    // Sorting by index, then modification id, gives permutations such as {42,80}
                    // and {80,42} the same sequence and therefore the same hash.
                    List<IIndexedModificationIdentifier> ModList = modList2.OrderBy(x => x.Index).ThenBy(y => y.ModificationId).ToList();

                    // hash it
                    string comboHash = "";
                    // Concatenates each mod's index and id text with no separator; the first list
                    // seen for a hash is kept and later ones are dropped.
                    foreach (IIndexedModificationIdentifier mod5 in ModList)
                        comboHash += mod5.Index.ToString() + mod5.ModificationId.ToString();

                    // add it to the one with condensed mods list if it hasn't been added
                    if (!condensedModMatch.Any(x => x.Item1 == comboHash))
                        condensedModMatch.Add(new Tuple<string, double, List<IIndexedModificationIdentifier>>(comboHash, massGrouping.Key, ModList));
                }

                // add the condensed lists to the main Mod list
                foreach (Tuple<string, double, List<IIndexedModificationIdentifier>> tupleItem in condensedModMatch)
                {
                    // A candidate is built only when the total mass exceeds _minModMass and the 10
                    // Da comparison against zero returns nonzero.
                    condensedModCombos.Add(new Tuple<double, List<IIndexedModificationIdentifier>>(massGrouping.Key, tupleItem.Item3));

                    // make the candidates
                    if (tupleItem.Item2 > _minModMass)
                        if (mzTolerance.IsWithinTolerance(0, tupleItem.Item2) != 0)
                            candidates.Add(GetCandidateProteoform(informationProvider, tupleItem.Item3));
                }
            }

            return candidates;
        }

        /// <summary>
        /// Follows the same recursion and mass rules as RecursiveCandidateGenerator but records
        /// each accepted list with its total mass instead of building candidates. It returns null
        /// at the cap and an empty list when no mod fits.
        /// </summary>
        private List<Tuple<double, List<IIndexedModificationIdentifier>>> RecursiveModificationCombinationsGenerator(IList<IIndexedModificationIdentifier> modList, IList<IModification> possibleMods, ICoreInformationProvider informationProvider)
        {
            if (modList.Count >= _maxMods)
                return null;

            List<Tuple<double, List<IIndexedModificationIdentifier>>> results = new List<Tuple<double, List<IIndexedModificationIdentifier>>>();
            for (int i = 0; i < possibleMods.Count; i++)
            {
                // combine the list of possible array with the new mod
                List<IIndexedModificationIdentifier> newModList = new List<IIndexedModificationIdentifier>();

                double massUnderConsideration = possibleMods[i].GetDeltaMass(MassType.Average);
                foreach (IIndexedModificationIdentifier mod in modList)
                {
                    newModList.Add(mod);
                    if (mod.Index != _proteinSequence.Length - 1)
                        massUnderConsideration += informationProvider.GetModification(mod).GetDeltaMass(MassType.Average);

                }

                // The recorded mass includes the new mod, so each tuple carries the full summed
                // delta mass of its list.
                double cutoff = _allowableDeltaM;
                if (massUnderConsideration < cutoff)
                {
                    // add the new modification
                    // add an Nterm mod to the front
                    newModList.Add(GetIndexedModification(possibleMods[i], 0));
                    // add a Cterm mod to end
                    newModList.Add(GetIndexedModification(possibleMods[i], _proteinSequence.Length - 1));

                    // add it to the list to be returned
                    results.Add(new Tuple<double, List<IIndexedModificationIdentifier>>(massUnderConsideration, newModList));

                    // recurse
                    var returnList = RecursiveModificationCombinationsGenerator(newModList, possibleMods, informationProvider);
                    if (returnList != null && returnList.Count > 0)
                        results.AddRange(returnList);
                }
            }
            return results;
        }


        /// <summary>
        /// Used manually to gather information for a specified localized proteoform. 
        /// </summary>
        /// <param name="coreInformationProvider"></param>
        private IMatcherTargetInfo GetTarget(ICoreInformationProvider coreInformationProvider)
        {



            // Fragments use monoisotopic masses and the instance fragment tolerance; the precursor
            // keeps its own mass type.
            var shiftedFragments = ShiftedFragments.CreateFromFragments(coreInformationProvider, _inferredMasses, _ionTypes.ToArray(), MassType.Monoisotopic, 0, _fragmentTolerance, new TolerantShiftedFragmentFactory());

            // The score name is the ion types' short names joined in list order, so types named
            // "c" and "z" give "cz".
            string scoreName = "";
            foreach (IIonType ionType in _ionTypes)
                scoreName = scoreName + ionType.ShortName;

            // The precursor is wrapped as the only neutral mass, with fixed intensity and no
            // charge states.
            return new MatcherTargetInfo(new[] { new ModMinerInferredNeutralMass(_precursorMass, _precursorMassType) }, _precursorMassType, shiftedFragments, MassType.Monoisotopic, scoreName);
        }

        /// <summary>
        /// Used manually to gather information for a specified localized proteoform. 
        /// </summary>
        /// <param name="coreInformationProvider"></param>
        public static IMatcherTargetInfo GetTarget(ICoreInformationProvider coreInformationProvider, ITolerance fragmentTolerance, IEnumerable<IInferredNeutralMass> fragmentMasses, IList<IIonType> ionTypes, double experimentalPrecursorMass, double theoreticalPrecursorMass, MassType precursorMassType, bool deltaM = false)
        {

            // Same construction as the instance overload, but every input is passed in instead of
            // read from fields.
            var shiftedFragments = ShiftedFragments.CreateFromFragments(coreInformationProvider, fragmentMasses, ionTypes.ToArray(), MassType.Monoisotopic, 0, fragmentTolerance, new TolerantShiftedFragmentFactory());

            // With deltaM the fragments are rebuilt using the experimental minus theoretical
            // precursor difference; theoreticalPrecursorMass is read only here. The cast throws if
            // the rebuilt object is not a ShiftedFragments.
            if (deltaM)
            { shiftedFragments = (ShiftedFragments) shiftedFragments.CreateNewWithDeltaMFragments(experimentalPrecursorMass - theoreticalPrecursorMass); }

            string scoreName = "";
            foreach (IIonType ionType in ionTypes)
                scoreName = scoreName + ionType.ShortName;

            return new MatcherTargetInfo(new[] { new ModMinerInferredNeutralMass(experimentalPrecursorMass, precursorMassType) }, precursorMassType, shiftedFragments, MassType.Monoisotopic, scoreName);
        }

        /// <summary>
        /// Puts each modification at its own Index on a fresh proteoform of the instance sequence,
        /// so callers' lists are read but not stored.
        /// </summary>
        private ICandidateProteoform GetCandidateProteoform(ICoreInformationProvider coreInformationProvider, IList<IIndexedModificationIdentifier> modList)
        {
            var proteoform = new ChemicalProteoform(_proteinSequence);

            foreach (IIndexedModificationIdentifier mod in modList)
                proteoform.AddModification(mod.Index, mod);

            return CandidateProteoform.CreateWithoutBiologicalInfo(proteoform, coreInformationProvider);
        }

        /// <summary>
        /// Static counterpart that takes the sequence explicitly.
        /// </summary>
        public static ICandidateProteoform GetCandidateProteoform(string sequence, ICoreInformationProvider coreInformationProvider, IList<IIndexedModificationIdentifier> modList)
        {
            var proteoform = new ChemicalProteoform(sequence);

            foreach (IIndexedModificationIdentifier mod in modList)
                proteoform.AddModification(mod.Index, mod);

            return CandidateProteoform.CreateWithoutBiologicalInfo(proteoform, coreInformationProvider);
        }

        /// <summary>
        /// Used to match a T.D. hit used during mod localization.
        /// </summary>
        /// <param name="coreInformationProvider"></param>
        /// <param name="matcherTargetInfo"></param>
        /// <param name="candidateProteoform"></param>
        public static IHit Match(ICoreInformationProvider coreInformationProvider, IMatcherTargetInfo matcherTargetInfo, ICandidateProteoform candidateProteoform, bool isDeltaM = false)
        {
            ProteoformMatcher matcher = new ProteoformMatcher(1, coreInformationProvider); // we're not expecting fragments rounded to Ints here, but precursors are rounded by this function.

            // A new matcher is created for every call, and the target's own precursors are passed
            // as the precursor set.
            return matcher.Match(matcherTargetInfo, candidateProteoform, matcherTargetInfo.Precursors, false, isDeltaM);
        }

        /// <summary>
        /// Column 0 of the result counts matched N-terminal fragments that contain residue i, and
        /// column 1 counts C-terminal ones. Fragments of any other terminus are ignored. With no
        /// matched fragments the array stays all zero.
        /// </summary>
        private int[,] WeighEvidence(int length, IHit hit)
        {

            int[,] coverage = new int[length, 2];

            if (hit.MatchedTheoreticalFragments != null && hit.MatchedTheoreticalFragmentsCount > 0)
            {
                foreach (IMatchedTheoreticalFragment fragment in hit.MatchedTheoreticalFragments)
                {
                    switch (fragment.IonType.Terminus)
                    {
                        case Terminus.N:
                            // An N-terminal fragment at cleavage site k covers residues 0 to k-1,
                            // so it is marked at k-1; k must be between 1 and length.
                            coverage[fragment.CleavageSiteIndex - 1, 0]++;
                            break;
                        case Terminus.C:
                            // A C-terminal fragment at cleavage site k covers residues k to the
                            // end, so it is marked at k.
                            coverage[fragment.CleavageSiteIndex, 1]++;
                            break;
                    }
                }

                // A suffix sum on column 0 and a prefix sum on column 1 spread each mark over
                // every residue the fragment covers. Example with length 4: an N mark at 1 gives 1
                // at residues 0 and 1; a C mark at 3 gives 1 only at residue 3.
                for (int i = 1; i < length; i++)
                {
                    coverage[length - i - 1, 0] += coverage[length - i, 0];
                    coverage[i, 1] += coverage[i - 1, 1];
                }
            }
            return coverage;
        }

        /// <summary>
        /// Counts distinct N-terminal prefix masses and C-terminal suffix masses over all
        /// candidates, excluding the full-length mass. It turns their number into a per-fragment
        /// random-match probability, then returns a binomial mean and spread widened by the spread
        /// of the mass multiplicities. Empty candidates or one-residue sequences leave no keys, and
        /// Average then throws.
        /// </summary>
        private NormalNormalBayesModel CreateModelOrig(IList<ICandidateProteoform> candidateList, int ionTypes, int observedFragments, double averageObervedFragment)
        {
            IDictionary<double, int> nMasses = new Dictionary<double, int>();
            IDictionary<double, int> cMasses = new Dictionary<double, int>();

            double maxMass = 0;
            foreach (ICandidateProteoform candidateProteoform in candidateList)
            {
                ReadOnlySpan<TopDownProteomics.Biochemistry.IResidue> residues = candidateProteoform.Residues.Span;
                var mass = candidateProteoform.GetMass(MassType.Monoisotopic);

                if (mass > maxMass)
                    maxMass = mass;

                double massAccumulator = 0;
                // Stops one residue short so the full-length mass is never counted as a cleavage
                // product.
                for (int i = 0; i < residues.Length - 1; i++)
                {
                    massAccumulator += residues[i].GetChemicalFormula().GetMass(MassType.Monoisotopic);
                    if (!nMasses.ContainsKey(massAccumulator)) nMasses.Add(massAccumulator, 0);
                    nMasses[massAccumulator]++;
                }

                massAccumulator = 0;
                for (int i = residues.Length - 1; i > 0; i--)
                {
                    massAccumulator += residues[i].GetChemicalFormula().GetMass(MassType.Monoisotopic);
                    if (!cMasses.ContainsKey(massAccumulator)) cMasses.Add(massAccumulator, 0);
                    cMasses[massAccumulator]++;
                }
            }
        
        // Integer division, so an odd product rounds down.
        int hypotheticalObservableMatches = ((nMasses.Count + cMasses.Count) * ionTypes) / 2;

            double averageCutSiteMass = (nMasses.Keys.Average() + cMasses.Keys.Average()) / 2;
            // Twice the tolerance at the average cut-site mass gives a window width; multiplied by
            // the match count and divided by the largest candidate mass, it gives the fraction of
            // that range covered by windows.
            double pp1 = _fragmentTolerance.GetTolerance(averageCutSiteMass) * 2 * hypotheticalObservableMatches / maxMass;

            double expectedCount = pp1 * observedFragments;

            // Binomial variance for observedFragments trials at probability pp1; the multiplicity
            // spread, divided by the candidate count, is added as a second variance term.
            double variance = observedFragments * pp1 * (1 - pp1);
            double sD = MathNet.Numerics.Statistics.Statistics.StandardDeviation(nMasses.Values.Select(i => (double)i).Concat(cMasses.Values.Select(i => (double)i)));
            sD /= candidateList.Count;
            variance += sD * sD;
            return new NormalNormalBayesModel(expectedCount, Math.Sqrt(variance));
        }




        /// <summary>
        /// Builds the prior from the largest of numCandidates independent Poisson counts. P(max
        /// &gt; i) is 1 - F(i)^n; for example, with n 2 and F(i) 0.9 it is 1 - 0.81 = 0.19. A null
        /// or empty candidate list makes every term 0, so mean and standard deviation are both 0.
        /// </summary>
        private NormalNormalBayesModel CreateModel(IList<ICandidateProteoform> candidateList, int ionTypes, int observedFragments, double averageObervedFragment)
        {
            int numCandidates = candidateList != null ? candidateList.Count : 0;

            // The rate is twice the tolerance at the average shifted mass, divided by 111.1, times
            // the ion-type count, times 2, times the number of observed fragments.
            Poisson poisson = new Poisson(_fragmentTolerance.GetTolerance(averageObervedFragment) * 2 / 111.1 * ionTypes * 2 * observedFragments);


            double expectation = 0;
            double secondMoment = 0;
            // Seeds the running CDF at observedFragments + 1 so the first pass of the loop yields
            // the probability mass at exactly observedFragments + 1.
            double previousCumulativeDistribution = 1 - Math.Pow(poisson.CumulativeDistribution(observedFragments + 1), numCandidates);

            // Each diff is P(max = i + 1), so the sums cover values 1 to observedFragments + 1.
            // Probability above that range is dropped, and the value 0 adds nothing to either
            // moment.
            for (int i = observedFragments; i >= 0; i--)
            {
                double cumulativeDistribution = 1 - Math.Pow(poisson.CumulativeDistribution(i), numCandidates);
                double diff = (cumulativeDistribution - previousCumulativeDistribution);

                expectation += diff * (i + 1);
                secondMoment += diff * (i + 1) * (i + 1);
                previousCumulativeDistribution = cumulativeDistribution;
            }

            // Standard deviation from the second moment minus the squared mean.
            return new NormalNormalBayesModel(expectation, Math.Sqrt(secondMoment - expectation * expectation));

        }

        /// <summary>
        /// Carries only a mass and its type; score is fixed at 0, both intensities at 1, and there
        /// are no charge states. It wraps the precursor for MatcherTargetInfo.
        /// </summary>
        class ModMinerInferredNeutralMass : IInferredNeutralMass
        {
            public ModMinerInferredNeutralMass(double mass, MassType massType)
            {
                Mass = mass;
                MassType = massType;
            }

            public double Score => 0;

            public MassType MassType { get; }

            public double Mass { get; }

            public double Intensity => 1;

            public double SumIntensity => 1;

            public ICollection<IInferredChargeState> ChargeStates => Array.Empty<IInferredChargeState>();
        }
    }


}
