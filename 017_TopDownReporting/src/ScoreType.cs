/*
 * Read-only description of one score: its name, description, keyword, display format string, range
 * ends, log-scale flag and direction.
 */
namespace TopDown.Reporting;

public class ScoreType : IScoreType
{
    /// <summary>
    /// badValueRange and goodValueRange are the bad and good ends, not a min and max: for
    /// lower-is-better scores the bad end is larger, for example 1E-08 against 1E-100.
    /// </summary>
    public ScoreType(string name, string description, string keyword, string format, double badValueRange, double goodValueRange, bool isLogScale, ScoreDirection scoreDirection)
    {
        Name = name;
        Description = description;
        Keyword = keyword;
        Format = format;
        ScoreDirection = scoreDirection;
        BadValueRange = badValueRange;
        GoodValueRange = goodValueRange;
        IsLogScale = isLogScale;
    }

    public string Name { get; }
    public string Description { get; }
    public string Keyword { get; }
    public string Format { get; }
    public double BadValueRange { get; }
    public double GoodValueRange { get; }
    public bool IsLogScale { get; }
    public ScoreDirection ScoreDirection { get; }
}
