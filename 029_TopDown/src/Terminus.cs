/*
 * Names the two ends of a protein chain, N and C.
 */
namespace TopDown
{
    public enum Terminus
    {
        N,
        C
    }
}
