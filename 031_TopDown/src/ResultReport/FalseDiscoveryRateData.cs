using System.Collections.Generic;

namespace TopDown.ResultReport
{
    /// <summary>
    /// The scores a false-discovery-rate estimate rests on: the decoy scores and the forward hits.
    /// </summary>
    public class FalseDiscoveryRateData
    {
        public ICollection<double> DecoyScores { get; set; }

        public ICollection<ForwardHitData> ForwardScores { get; set; }
    }
}
