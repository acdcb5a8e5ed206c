/*
 * Bundles what a fragment matcher needs about one target: inferred precursor masses, mass types,
 * shifted observed fragments and the fragmentation method id. The lambda model members read
 * fragment counts and ion types straight from ShiftedFragments. ShallowCloneWithDeltaMFragments
 * returns a copy whose fragments are shifted by a mass while all other members are shared with the
 * original.
 */
using TopDown.MassSpectrometry;
using TopDown.Scoring.Lambda;
using TopDown.SpectralProcessing;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class MatcherTargetInfo : ILambdaModelTarget, IMatcherTargetInfo
    {
        /// <summary>
        /// FragmentationMethod, PScore and PosteriorProbabilityScore stay null with this
        /// constructor.
        /// </summary>
        public MatcherTargetInfo(IInferredNeutralMass[] precursors, MassType precursorMassType, IShiftedFragments fragments,
            MassType fragmentMassType, string fragmentationMethod)
        {
            Precursors = precursors;
            PrecursorMassType = precursorMassType;
            ShiftedFragments = fragments;
            FragmentMassType = fragmentMassType;
            FragmentationMethodId = fragmentationMethod;
        }

        /// <summary>
        /// The form the older search runner builds: stored precursor masses, the fragmentation
        /// method itself, and the P-score and posterior probability score of the target's search.
        /// </summary>
        public MatcherTargetInfo(InstrumentData.INeutralMassSummary[] precursors, MassType precursorMassType, IShiftedFragments fragments,
            MassType fragmentMassType, IFragmentationMethod fragmentationMethod, TopDown.Scoring.PScore pScore, IPosteriorProbabilityScore posteriorProbabilityScore)
            : this(System.Array.ConvertAll(precursors, InferredMassFromSummary.Create), precursorMassType, fragments, fragmentMassType, fragmentationMethod?.Id)
        {
            // The chained call converts each precursor summary with
            // InferredMassFromSummary.Create, and a null method passes a null id.
            FragmentationMethod = fragmentationMethod;
            PScore = pScore;
            PosteriorProbabilityScore = posteriorProbabilityScore;
        }

        public IFragmentationMethod FragmentationMethod { get; private set; }

        /// <summary>
        /// The number of observed fragments.
        /// </summary>
        public int FragmentCount => ObservedFragmentCount;

        public TopDown.Scoring.PScore PScore { get; private set; }

        public IPosteriorProbabilityScore PosteriorProbabilityScore { get; private set; }

        /// <summary>
        /// Setters are private, so these change only through the constructors or when a clone
        /// replaces ShiftedFragments.
        /// </summary>
        public IInferredNeutralMass[] Precursors { get; private set; }
        public MassType PrecursorMassType { get; private set; }
        public IShiftedFragments ShiftedFragments { get; private set; }

        public string FragmentationMethodId { get; private set; }
        public MassType FragmentMassType { get; private set; }

        #region ILambdaModelTarget Implementation

        public int ObservedFragmentCount
        {
            get { return ShiftedFragments.OriginalFragments.Count; }
        }

        public IIonType[] NTerminalIonTypes
        {
            get { return ShiftedFragments.NTerminalIonTypes; }
        }

        public IIonType[] CTerminalIonTypes
        {
            get { return ShiftedFragments.CTerminalIonTypes; }
        }

        #endregion

        /// <summary>
        /// MemberwiseClone copies references, so the clone shares the precursor array, fragments
        /// and score objects with this instance.
        /// </summary>
        public MatcherTargetInfo ShallowClone()
        {
            return (MatcherTargetInfo)MemberwiseClone();
        }

        public MatcherTargetInfo ShallowCloneWithDeltaMFragments(double deltaM)
        {
            var clone = ShallowClone();
            // Only the clone gets the new fragment set; this instance keeps its own
            // ShiftedFragments.
            clone.ShiftedFragments = ShiftedFragments.CreateNewWithDeltaMFragments(deltaM);
            return clone;
        }
    }
}
