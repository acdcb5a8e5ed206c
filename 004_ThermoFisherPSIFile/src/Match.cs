/*
 * Plain data holder for one scored match: four double scores and eight integer counts and
 * positions, all set to zero by the constructor and freely settable afterwards. Nothing here
 * computes, validates or ranks them, so any range or ordering rule comes from the code that fills
 * a Match.
 */
namespace ThermoFisher.PSIFile
{
    public class Match
    {
        #region Constructors

        public Match()
        {
            DeltaCn = 0.0;
            Sf = 0.0;
            Sp = 0.0;
            XCorr = 0.0;

            Duplicates = 0;
            EndPos = 0;
            IonsMatched = 0;
            IonsTotal = 0;
            Rank = 0;
            ReadingFrame = 0;
            RSp = 0;
            StartPos = 0;
        }

        #endregion

        #region Public

        public double DeltaCn { get; set; }

        public double Sf { get; set; }

        public double Sp { get; set; }

        public double XCorr { get; set; }

        public int Duplicates { get; set; }

        public int EndPos { get; set; }

        public int IonsMatched { get; set; }

        public int IonsTotal { get; set; }

        public int Rank { get; set; }

        public int ReadingFrame { get; set; }

        public int RSp { get; set; }

        public int StartPos { get; set; }

        #endregion
    }
}
