namespace TopDown.Cadmium;

/// <summary>
/// The mean and spread of slopes for one charge, plus a per-slope score.
/// </summary>
public interface ISingleChargeData
{
    int Charge { get; }
    double Mean { get; }
    double StandardDeviation { get; }
    double GetScoreForSlope(double slope);
}
