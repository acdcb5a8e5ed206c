/*
 * Runs an action over an integer range, either with Parallel.For or as a plain ascending loop.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace TopDown.Cadmium
{
    public static class TaskUtility2
    {
        public static void RunParallelOrSerialFor(int fromInclusive, int toExclusive, ParallelOptions po, Action<int> action)
        {
            if (ShouldRunSerial(po))
            {
                for (int i = fromInclusive; i < toExclusive; ++i)
                {
                    action(i);
                }
            }
            else
            {
                Parallel.For(fromInclusive, toExclusive, po, action);
            }
        }

        private static bool ShouldRunSerial([NotNullWhen(false)] ParallelOptions? po)
        {
            // Null options, or a limit of one or less, mean serial; a default ParallelOptions has
            // MaxDegreeOfParallelism -1 and so also runs serially here.
            return po is null || po.MaxDegreeOfParallelism <= 1;

        }
    }
}
