/*
 * Searches centroid spectra against candidate proteoforms and estimates how likely each match is
 * to be chance by scoring decoys as well. For each candidate from the provider, Match builds an
 * isotopic distribution from its chemical formula, and the validator scores that distribution
 * against the spectrum. Real matches are kept only at or above the cutoff, while every decoy
 * scoring zero or more is kept. When the first pass yields fewer decoy attempts than the
 * configured minimum, a second pass draws more decoys per candidate. Each kept real match then
 * gets an empirical p-value against the pooled decoy scores.
 */
using TopDown.MassSpectrometry;
using TopDown.Collections;
using TopDown.Proteomics;
using TopDown.SpectralProcessing.IsotopicValidation;
using TopDown.Tools;
using TopDownProteomics.Tools;
using TopDownProteomics.MassSpectrometry;

namespace TopDown.Search;

public class IntactSpectrumSearch
{
    /// <summary>
    /// Shared by every Match call, including concurrent ones from the parallel loops.
    /// </summary>
    private IIsotopicDistributionQualityValidator _validator;
    private IIsotopicDistributionGenerator _distributionCalculator;
    private ICoreInformationProvider _coreInformationProvider;
    /// <summary>
    /// Charge bounds passed straight to the validator; null is forwarded as is.
    /// </summary>
    private int? _minCharge;
    private int? _maxCharge;
    private ParallelOptions _parallelOptions;
    /// <summary>
    /// Target number of decoy attempts, used to decide how many extra decoy rounds each candidate
    /// gets.
    /// </summary>
    private int _minNumDecoys;

    public IntactSpectrumSearch(IIsotopicDistributionQualityValidator validator, 
        IIsotopicDistributionGenerator distributionCalculator, ICoreInformationProvider coreInformationProvider, 
        int? minCharge, int? maxCharge, ParallelOptions parallelOptions = null, int minDecoys=10_000)
    {
        _validator = validator;
        _distributionCalculator = distributionCalculator;
        _coreInformationProvider = coreInformationProvider;
        _minCharge = minCharge;
        _maxCharge = maxCharge;
        _parallelOptions = parallelOptions;
        _minNumDecoys = minDecoys;
    }

    public IntactSpectrumHit Search(ICentroidSpectrum centroidSpectrum, double fitSCoreCutoff,
        IAmbiguousProteoformProvider ambiguousProteoformProvider,
        IDecoyAmbiguousProteoformFactory decoyAmbiguousProteoformFactory, IProgress<double> progress = null)
    {
        var matches = new List<MS1AscMatch>();
        var decoyMatches = new List<MS1AscMatch>();
        var count = 0;
        // The lists are shared across worker threads, so each Add is locked and count uses
        // Interlocked.
        TaskUtility.RunParallelOrSerialForEach(ambiguousProteoformProvider.GetProteoforms(), _parallelOptions, baseProteoform =>
        {
            var actualMatch = Match(centroidSpectrum, baseProteoform);
            if (actualMatch.FitScore >= fitSCoreCutoff)
            {
                lock (matches)
                    matches.Add(actualMatch);
            }
            var decoy = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);
            var decoyMatch = Match(centroidSpectrum, decoy);
            // A null validation result gives a FitScore of 0, so such decoys are still kept.
            if (decoyMatch.FitScore >= 0)
            {
                lock (decoyMatches)
                    decoyMatches.Add(decoyMatch);
            }
            Interlocked.Increment(ref count);
        });

        // Example: with 10,000 minimum decoys and 2,500 candidates, 4 extra decoys per candidate
        // are drawn. That makes 5 attempts each, counting the first pass. A result of 1 or less
        // skips the second pass.
        var decoyRunsRequired = (int) Math.Ceiling(_minNumDecoys / (double) count);
        if (decoyRunsRequired > 1)
        {
            // The provider is enumerated again here, so it must yield the same candidates on each
            // call for the decoy count to be as planned.
            TaskUtility.RunParallelOrSerialForEach(ambiguousProteoformProvider.GetProteoforms(), _parallelOptions, baseProteoform =>
            {
                for (int i = 0; i < decoyRunsRequired; i++)
                {
                    var decoy = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);
                    var decoyMatch = Match(centroidSpectrum, decoy);
                    if (decoyMatch.FitScore >= 0)
                    {
                        lock (decoyMatches)
                            decoyMatches.Add(decoyMatch);
                    }
                }
            });
        }

        // Example: if 4 of 9,999 kept decoys score at or above a match, its PValue is
        // (4+1)/(9,999+1) = 0.0005. The +1 terms keep the value above zero even when no decoy
        // reaches the score.
        foreach (var match in matches)
        {
            match.PValue = (decoyMatches.Count(d => d.FitScore >= match.FitScore) + 1D) /
                           (decoyMatches.Count + 1D);
        }
        // A single spectrum is wrapped in a target with scan 0.
        return new IntactSpectrumHit(matches, decoyMatches, new IntactSpectrumTarget(0, centroidSpectrum));
    }

    /// <summary>
    /// This is an iterator, so no search runs until the result is enumerated, and each new
    /// enumeration runs the whole search again. No PValue is assigned here.
    /// </summary>
    public IEnumerable<IntactSpectrumHit> Search(IList<IntactSpectrumTarget> targets,
        double fitSCoreCutoff, IAmbiguousProteoformProvider ambiguousProteoformProvider,
        IDecoyAmbiguousProteoformFactory decoyAmbiguousProteoformFactory, IProgress<double> progress = null)
    {
        var matches = new MultiValueDictionary<IntactSpectrumTarget, MS1AscMatch>();
        var decoyMatches = new MultiValueDictionary<IntactSpectrumTarget, MS1AscMatch>();
        var count = 0;
        TaskUtility.RunParallelOrSerialForEach(ambiguousProteoformProvider.GetProteoforms(), _parallelOptions, baseProteoform =>
        {
            // In the first pass, one decoy per candidate is reused against every target.
            var decoy = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);

            foreach (var target in targets)
            {
                var actualMatch = Match(target.Spectrum, baseProteoform);
                if (actualMatch.FitScore >= fitSCoreCutoff)
                {
                    lock (matches)
                        matches.Add(target, actualMatch);
                }

                var decoyMatch = Match(target.Spectrum, decoy);
                if (decoyMatch.FitScore >= 0)
                {
                    lock (decoyMatches)
                        decoyMatches.Add(target, decoyMatch);
                }
            }
            Interlocked.Increment(ref count);
        });

        // Same rule as the single-spectrum search, but each decoy here is scored against all
        // targets.
        var decoyRunsRequired = (int) Math.Ceiling(_minNumDecoys / (double) count);
        if (decoyRunsRequired > 1)
        {
            TaskUtility.RunParallelOrSerialForEach(ambiguousProteoformProvider.GetProteoforms(), _parallelOptions, baseProteoform =>
            {
                for (int i = 0; i < decoyRunsRequired; i++)
                {
                    var decoy = decoyAmbiguousProteoformFactory.CreateDecoy(baseProteoform, _coreInformationProvider);

                    foreach (var target in targets)
                    {
                        var decoyMatch = Match(target.Spectrum, decoy);
                        if (decoyMatch.FitScore >= 0)
                        {
                            lock (decoyMatches)
                                decoyMatches.Add(target, decoyMatch);
                        }
                    }
                }
            });
        }
        
        foreach (var target in targets)
            yield return new IntactSpectrumHit(matches[target]
                .ToList(), decoyMatches[target].ToList(), target);
    }

    /// <summary>
    /// The result pairs the validator's result with the candidate, so FitScore comes from that
    /// result's Score.
    /// </summary>
    private MS1AscMatch Match(ICentroidSpectrum centroidSpectrum, IAmbiguousProteoform baseProteoform)
    {
        var chemicalFormula = baseProteoform.ChemicalFormula;
        var isotopicDistribution =
            _distributionCalculator.GenerateIsotopicDistribution(chemicalFormula);
        var validationResult = _validator.Validate(centroidSpectrum.GetFullCentroidData(),
            isotopicDistribution, _minCharge, _maxCharge);
        return new MS1AscMatch(validationResult, baseProteoform);
    }

    public class IntactSpectrumHit
    {
        private List<MS1AscMatch> _realMatches;
        private List<MS1AscMatch> _decoyMatches;


        public IntactSpectrumHit(List<MS1AscMatch> realMatches, List<MS1AscMatch> decoyMatches,
            IntactSpectrumTarget target)
        {
            _realMatches = realMatches;
            _decoyMatches = decoyMatches;
            Target = target;
        }

        public IReadOnlyCollection<MS1AscMatch> RealMatches => _realMatches;
        public IReadOnlyCollection<MS1AscMatch> DecoyMatches => _decoyMatches;
        public IntactSpectrumTarget Target { get; }
    }

    public class MS1AscMatch
    {
        public MS1AscMatch(INeutralMassValidationResult validationResult, IAmbiguousProteoform entryMatch)
        {
            ValidationResult = validationResult;
            Proteoform = entryMatch;
        }

        public IAmbiguousProteoform Proteoform { get; }
        public INeutralMassValidationResult ValidationResult { get; }

        /// <summary>
        /// Falls back to 0 when the validator returned no result.
        /// </summary>
        public double FitScore => ValidationResult?.Score ?? 0;

        /// <summary>
        /// Set only by the single-spectrum Search; defaults to 0 otherwise.
        /// </summary>
        public double PValue { get; set; }
    }

    public class IntactSpectrumTarget
    {
        public IntactSpectrumTarget(int scan, ICentroidSpectrum spectrum)
        {
            Scan = scan;
            Spectrum = spectrum;
        }

        public int Scan { get; }
        public ICentroidSpectrum Spectrum { get; }
    }
}
