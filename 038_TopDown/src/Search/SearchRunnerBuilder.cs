/*
 * Assembles a search algorithm and turns it into a runner: one of the base-algorithm methods sets
 * SearchAlgorithm, ApplyAllScores wraps that algorithm in a fixed chain of scoring and filtering
 * layers, and ToSearchRunner hands the outermost layer to a new SearchRunnerNew. The methods share
 * only the SearchAlgorithm property, and each returns the builder for chaining. A base method must
 * run before ApplyAllScores or ToSearchRunner, which throw TopDownException on a null algorithm.
 * Calling a base method afterwards replaces the whole chain, and calling ApplyAllScores twice
 * wraps the already-wrapped chain again.
 */
using System.Linq;
using System.Threading.Tasks;
using TopDown.Scoring.Lambda;

namespace TopDown.Search;

public class SearchRunnerBuilder
{
    /// <summary>
    /// Holds the current root of the algorithm chain; each base method overwrites it, and
    /// ApplyAllScores replaces it with the outermost wrapper it built.
    /// </summary>
    public ISearchAlgorithm SearchAlgorithm { get; set; }

    public SearchRunnerNew ToSearchRunner(SearchRunnerParameters searchRunnerParameters, ICoreInformationProvider coreInformationProvider)
    {
        if (SearchAlgorithm == null)
        {
            throw new TopDownException("Can't create a search runner using a null algorithm.");
        }
        // A fresh messenger is made on each call, so the runner always has one and will call
        // SearchStarting and SearchEnded on the chain around its run.
        var messenger = new Messaging.Messenger();
        return new SearchRunnerNew(SearchAlgorithm, searchRunnerParameters, coreInformationProvider, messenger);
    }

    /// <summary>
    /// Plain settings holder read only by ApplyAllScores; LambdaModel and CalcDecoyCScore matter
    /// only when C-scores are included, and MaxNumberOfHits feeds only the extra-hits buffer.
    /// </summary>
    public class ScoreParameters
    {
        public ScoreParameters(ITolerance fragmentTolerance,
            bool deltaM, 
            bool useAverageFragmentMass, 
            bool subsequenceSearch, 
            ILambdaModel lambdaModel, 
            bool calcDecoyCScore,
            bool removeRedundantDeltaMHits,
            ITolerance deltaMModTolerance,
            int minDeltaMFragments,
            int maxNumberOfHits,
            bool removeWorseDeltaMHits,
            bool mergeAmbiguosHits = false,
            bool deltaMRecalculatorLegacyMode = false)
        {
            FragmentTolerance = fragmentTolerance;
            DeltaM = deltaM;
            UseAverageFragmentMass = useAverageFragmentMass;
            SubsequenceSearch = subsequenceSearch;
            LambdaModel = lambdaModel;
            CalcDecoyCScore = calcDecoyCScore;
            RemoveRedundantDeltaMHits = removeRedundantDeltaMHits;
            DeltaMModTolerance = deltaMModTolerance;
            MinDeltaMFragments = minDeltaMFragments;
            MaxNumberOfHits = maxNumberOfHits;
            RemoveWorseDeltaMHits = removeWorseDeltaMHits;
            MergeAmbiguousHits = mergeAmbiguosHits;
            DeltaMRecalculatorLegacyMode = deltaMRecalculatorLegacyMode;
        }

        public ITolerance FragmentTolerance { get; set; }
        public bool DeltaM { get; set; }
        public bool UseAverageFragmentMass { get; set; }
        public bool SubsequenceSearch { get; set; }
        public ILambdaModel LambdaModel { get; set; }
        public bool CalcDecoyCScore { get; set; }
        public bool RemoveRedundantDeltaMHits { get; set; }
        /// <summary>
        /// Used only by the redundant delta-M hit remover; leaving it null skips that layer even
        /// when RemoveRedundantDeltaMHits is true.
        /// </summary>
        public ITolerance DeltaMModTolerance { get; set; }
        public int MinDeltaMFragments { get; set; }
        public int MaxNumberOfHits { get; set; }
        public bool RemoveWorseDeltaMHits { get; set; }
        public bool MergeAmbiguousHits { get; set; }
        /// <summary>
        /// Chooses where delta-M recalculation sits: below P-score in legacy mode, or above E-value
        /// otherwise, where it also gets the P-score layer and a final score replacer.
        /// </summary>
        public bool DeltaMRecalculatorLegacyMode { get; set; }
    }

    public SearchRunnerBuilder ApplyAllScores(ScoreParameters scoreParameters, bool includeCScore = true)
    {
        if (SearchAlgorithm == null)
        {
            throw new TopDownException("Can't apply scores using a null search algorithm.");
        }

        // Each step wraps the previous algorithm, so the layer added last is outermost and is what
        // SearchAlgorithm ends up holding; duplicate removal always sits directly above the base
        // search.
        ISearchAlgorithm prevAlgorithm = SearchAlgorithm;
        prevAlgorithm = new DuplicateHitRemoverAlgorithm(prevAlgorithm);

        if (scoreParameters.DeltaM && scoreParameters.DeltaMRecalculatorLegacyMode)
        {
            // In legacy mode, recalculation runs below P-score and receives null instead of a
            // P-score algorithm, and no score replacer is added at the end.
            prevAlgorithm = new DeltaMRecalculatorAlgorithm(prevAlgorithm, null, scoreParameters.MinDeltaMFragments, scoreParameters.RemoveWorseDeltaMHits);
            if (scoreParameters.RemoveRedundantDeltaMHits && scoreParameters.DeltaMModTolerance != null)
            {
                prevAlgorithm = new DeltaMRedundantHitRemoverAlgorithm(prevAlgorithm, scoreParameters.DeltaMModTolerance);
            }
        }

        var pscoreAlgorithm = new PScoreAlgorithm(prevAlgorithm, scoreParameters.FragmentTolerance, scoreParameters.DeltaM, scoreParameters.UseAverageFragmentMass);
        prevAlgorithm = pscoreAlgorithm;

        var evalueAlgorithm = new EValueAlgorithm(prevAlgorithm, scoreParameters.SubsequenceSearch);
        prevAlgorithm = evalueAlgorithm;

        // Example with DeltaM on, legacy off, redundant removal on with a tolerance, and C-score
        // included, from innermost to outermost: base, duplicate remover, P-score, E-value,
        // delta-M recalculator, redundant remover, proteoform level, C-score, extra-hits buffer,
        // score replacer.
        if (scoreParameters.DeltaM && !scoreParameters.DeltaMRecalculatorLegacyMode)
        {
            prevAlgorithm = new DeltaMRecalculatorAlgorithm(prevAlgorithm, pscoreAlgorithm, scoreParameters.MinDeltaMFragments, scoreParameters.RemoveWorseDeltaMHits);
            if(scoreParameters.RemoveRedundantDeltaMHits && scoreParameters.DeltaMModTolerance != null)
            {
                prevAlgorithm = new DeltaMRedundantHitRemoverAlgorithm(prevAlgorithm, scoreParameters.DeltaMModTolerance);
            }
        }

        //before we apply C score, it's important that we've removed the redundant delta m hits; otherwise the proteoform-level check will include proteoforms with only a
        //single non-redundant match, and incorrectly decide they have two matches, preventing them from being excluded from c-score calculation.
        prevAlgorithm = new ProteoformLevelAlgorithm(prevAlgorithm, scoreParameters.MergeAmbiguousHits);

        if (includeCScore)
        {
            prevAlgorithm = new CScoreAlgorithm(prevAlgorithm, scoreParameters.LambdaModel, scoreParameters.CalcDecoyCScore);
        }

        // Always added, with the hit cap from the parameters and a fixed 10 as its third argument.
        prevAlgorithm = new ExtraHitsBufferAlgorithm(prevAlgorithm, scoreParameters.MaxNumberOfHits, 10);

        if (scoreParameters.DeltaM && !scoreParameters.DeltaMRecalculatorLegacyMode)
        {
            // The E-value layer instance built above is passed in here, which is why it was kept
            // in evalueAlgorithm.
            prevAlgorithm = new DeltaMRecalculatorAlgorithm.ScoreReplacerAlgorithm(prevAlgorithm, evalueAlgorithm);
        }

        SearchAlgorithm = prevAlgorithm;

        return this;
    }

    public SearchRunnerBuilder BasicSearchAlgorithm(ICandidateProteoformProvider candidateProteoformProvider, 
        BasicSearchAlgorithm.Parameters parameters, ParallelOptions parallelOptions = null)
    {
        // This base search and LegacyBiomarker supply a ShuffleCandidateProteoformFactory as the
        // decoy factory; the three context-provider variants take none. Any earlier chain in
        // SearchAlgorithm is discarded.
        var decoyCandidateProteoformFactory = new ShuffleCandidateProteoformFactory();
        ISearchAlgorithm searchAlgorithm = new BasicSearchAlgorithm(candidateProteoformProvider, decoyCandidateProteoformFactory, parallelOptions, parameters);
        SearchAlgorithm = searchAlgorithm;
        return this;
    }

    public SearchRunnerBuilder ProducerConsumerSearchAlgorithm(ITargetSearchContextProvider targetSearchContextProvider,
        ProducerConsumerSearchAlgorithm.Parameters parameters, ParallelOptions parallelOptions = null)
    {
        // A null parallelOptions is passed through unchanged.
        ISearchAlgorithm searchAlgorithm = new ProducerConsumerSearchAlgorithm(targetSearchContextProvider, parallelOptions, parameters);
        SearchAlgorithm = searchAlgorithm;
        return this;
    }

    public SearchRunnerBuilder BasicSearchConsumer(ITargetSearchContextProvider targetSearchContextProvider, 
        BasicSearchAlgorithmConsumer.Parameters parameters, ParallelOptions parallelOptions = null)
    {
        ISearchAlgorithm searchAlgorithm = new BasicSearchAlgorithmConsumer(targetSearchContextProvider, parallelOptions, parameters);
        SearchAlgorithm = searchAlgorithm;
        return this;
    }

    public SearchRunnerBuilder LegacyBiomarker(ICandidateProteoformProvider candidateProteoformProvider, LegacyBiomarkerSearchAlgorithm.Parameters parameters,
        ParallelOptions parallelOptions = null)
    {
        var decoyCandidateProteoformFactory = new ShuffleCandidateProteoformFactory();
        ISearchAlgorithm searchAlgorithm = new LegacyBiomarkerSearchAlgorithm(candidateProteoformProvider, decoyCandidateProteoformFactory, parallelOptions, parameters);
        SearchAlgorithm = searchAlgorithm;
        return this;
    }

    public SearchRunnerBuilder BasicSearchObservableConsumer(IObservableTargetSearchContextProvider targetSearchContextProvider,
        BasicSearchAlgorithmObservableConsumer.Parameters parameters, ParallelOptions parallelOptions = null)
    {
        ISearchAlgorithm searchAlgorithm = new BasicSearchAlgorithmObservableConsumer(targetSearchContextProvider, parallelOptions, parameters);
        SearchAlgorithm = searchAlgorithm;
        return this;
    }
}
