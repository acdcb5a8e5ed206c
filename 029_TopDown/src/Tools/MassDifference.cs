namespace TopDown.Tools
{
    /// <summary>
    /// Observed minus theoretical mass, in Da and in ppm of the theoretical mass.
    /// </summary>
    public readonly struct MassDifference
    {
        public MassDifference(double difference, double differencePpm)
        {
            Difference = difference;
            DifferencePpm = differencePpm;
        }

        public double Difference { get; }

        public double DifferencePpm { get; }
    }
}
