using System.Collections.Generic;
using TopDown.InstrumentData;
using TopDown.SpectralProcessing;

namespace TopDown.Search
{
    /// <summary>
    /// A stored neutral mass (the older target model's INeutralMassSummary) seen as an inferred
    /// neutral mass, so the matcher can take it; Summary gives the stored mass back, and the
    /// object still answers as the stored mass too.
    /// </summary>
    public class InferredMassFromSummary : IInferredNeutralMass, INeutralMassSummary
    {
        public InferredMassFromSummary(INeutralMassSummary summary)
        {
            Summary = summary;
        }

        public static IInferredNeutralMass Create(INeutralMassSummary summary) => new InferredMassFromSummary(summary);

        /// <summary>
        /// The stored mass behind an inferred mass made here; any other mass gives null.
        /// </summary>
        public static INeutralMassSummary GetSummary(IInferredNeutralMass mass) => (mass as InferredMassFromSummary)?.Summary;

        public INeutralMassSummary Summary { get; }

        public double Mass => Summary.Mass;

        public double Intensity => Summary.Intensity;

        public double Score => Summary.Score;

        public MassType MassType => Summary.MassType;

        public ICollection<IInferredChargeState> ChargeStates => null;

        public double SumIntensity => Summary.Intensity;

        public int Id => Summary.Id;

        public INeutralMassSummary Clone() => Summary.Clone();
    }
}
