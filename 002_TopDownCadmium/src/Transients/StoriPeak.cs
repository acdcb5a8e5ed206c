namespace TopDown.Cadmium.Transients;

/// <summary>
/// One FT peak with its STORI plot, the plot's largest magnitude and the linear segments found in
/// it.
/// </summary>
public class StoriPeak
{
    public StoriPeak(FTPeak ftPeak, StoriPlot storiPlot, double storiMax, IList<LinearSegment> segments)
    {
        FTPeak = ftPeak;
        StoriPlot = storiPlot;
        StoriMax = storiMax;
        Segments = segments;
    }

    public FTPeak FTPeak { get; }
    public StoriPlot StoriPlot { get; }
    public double StoriMax { get; }
    public IList<LinearSegment> Segments { get; }
}
