namespace TopDown.Results
{
    /// <summary>
    /// The outcome of a quantitative comparison for one mass: its estimate, interval and false discovery rate
    /// </summary>
    public interface IQuantHit
    {
        int Id { get; }

        QuantHitType HitType { get; set; }

        double FalseDiscoveryRate { get; set; }

        double NegativeLogFalseDiscoveryRate { get; set; }

        double Estimate { get; set; }

        double Lower { get; set; }

        double Upper { get; set; }
    }
}
