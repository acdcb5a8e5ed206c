/*
 * Immutable message that carries a count of candidates found, sent when the search space grows.
 */
namespace TopDown.Messaging
{
    public class TotalSearchSpaceIncreasedMessage
    {
        public TotalSearchSpaceIncreasedMessage(int candidatesFound)
        {
            CandidatesFound = candidatesFound;
        }

        public int CandidatesFound { get; }
    }
}
