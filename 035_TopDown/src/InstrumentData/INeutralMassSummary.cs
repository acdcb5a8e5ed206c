namespace TopDown.InstrumentData
{
    /// <summary>
    /// A neutral mass inferred from a spectrum, of one mass type.
    /// </summary>
    public interface INeutralMassSummary
    {
        int Id { get; }
        double Mass { get; }
        double Intensity { get; }
        double Score { get; }
        MassType MassType { get; }
    }
}
