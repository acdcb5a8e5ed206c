/*
 * Describes a score by its name, description, keyword, format, good and bad value ranges, log
 * scale flag and direction; only Id is settable.
 */
namespace TopDown.ResultReport
{
    public interface IScoreType
    {
        int Id { get; set; }
        string Name { get; }
        string Description { get; }
        string Keyword { get; }
        string Format { get; }
        double BadValueRange { get; }
        double GoodValueRange { get; }
        bool IsLogScale { get; }
        ScoreDirection ScoreDirection { get; }
    }
}
