using System.Collections.Generic;
using System.Linq;
using TopDown.Search;
using TopDown.SpectralProcessing;

namespace TopDown.Results;

public class Hit : IHit
{
    public Hit(ICandidateProteoform proteoform, IReadOnlyCollection<IMatchedTheoreticalFragment> matchedTheoreticalFragments) 
    {
        Proteoform = proteoform;
        MatchedTheoreticalFragments = matchedTheoreticalFragments;
        // A null collection is allowed: the counts become zero and
        // MatchedTheoreticalFragmentsCount reports 0.
        if (matchedTheoreticalFragments == null)
        {
            NTerminalIonsCount = 0;
            CTerminalIonsCount = 0;
        }
        else
        {
            NTerminalIonsCount =
                matchedTheoreticalFragments.Count(m => m.IonType.Terminus == TopDownProteomics.Proteomics.Terminus.N);
            // Every fragment that is not N-terminal is counted as C-terminal, including ion types
            // with any other terminus.
            CTerminalIonsCount = matchedTheoreticalFragments.Count - NTerminalIonsCount;
        }

        // Starts empty; scores are added later by key.
        Scores = new Dictionary<string, Quadruple.Quad>();
    }
    public int Id { get; set; }

    public ICandidateProteoform Proteoform { get; set; }

    public bool IsBiomarkerHit { get; set; }

    public double MassDifferenceDaltons { get; set; }

    public double MassDifferencePpm { get; set; }

    public IInferredNeutralMass MatchingPrecursor { get; set; }

    public IReadOnlyCollection<IMatchedTheoreticalFragment> MatchedTheoreticalFragments { get; }
    public int MatchedTheoreticalFragmentsCount
    {
        get
        {
            return MatchedTheoreticalFragments?.Count ?? 0;
        }
    }

    public int NTerminalIonsCount { get; private set; }

    public int CTerminalIonsCount { get; private set; }

    public IDictionary<string, Quadruple.Quad> Scores { get; private set; }

    public bool IsDeltaM { get; set; }
}
