namespace TopDown.Domain.Results
{
    /// <summary>
    /// How many hits beat a score (Rank) out of all hits counted (Total)
    /// </summary>
    public class HitRank
    {
        public int Rank { get; set; }

        public int Total { get; set; }
    }
}
