namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// The peaks of a distribution: the first NumberOfIonsCalculated entries of Scan (null when
    /// the distribution could not be made).
    /// </summary>
    internal class DistributionResult
    {
        public SimulationResult[] Scan { get; set; }

        public long NumberOfIonsCalculated { get; set; }
    }
}
