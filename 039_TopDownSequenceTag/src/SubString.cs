/*
 * Records one run shared by a candidate and a tag: its text, where it starts in each string, and
 * its character count.
 */
namespace TopDown.SequenceTag
{
    public class SubString
    {
        private readonly string _string;

        public int CanddiateStart { get; set; }
        public int TagStart { get; set; }
        public int Count { get; set; }

        public SubString(string s, int canddiateStart, int tagStart, int count)
        {
            _string = s;
            CanddiateStart = canddiateStart;
            TagStart = tagStart;
            Count = count;
        }

        public override string ToString()
        {
            return _string;
        }
    }
}
