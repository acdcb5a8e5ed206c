/*
 * Describes one kind of score; the constructor stores every argument in a get-only property,
 * except Id, which stays settable and defaults to 0 when omitted. ScoreDirection tells whether
 * lower or higher values rank better, and the good and bad value ranges together with IsLogScale
 * describe the score's scale.
 */
namespace TopDown.ResultReport
{
    public class ScoreType : IScoreType
    {
        public ScoreType(string name, string description, string keyword, string format, double badValueRange, double goodValueRange, bool isLogScale,
            ScoreDirection scoreDirection, int id = 0)
        {
            Id = id;
            Name = name;
            Description = description;
            Keyword = keyword;
            Format = format;
            ScoreDirection = scoreDirection;
            BadValueRange = badValueRange;
            GoodValueRange = goodValueRange;
            IsLogScale = isLogScale;
        }

        public int Id { get;set; }

        public string Name { get; }

        public string Description { get; }

        public string Keyword { get; }

        public string Format { get; }

        public double BadValueRange { get; }

        public double GoodValueRange { get; }

        public bool IsLogScale { get; }

        public ScoreDirection ScoreDirection { get; }
    }
}
