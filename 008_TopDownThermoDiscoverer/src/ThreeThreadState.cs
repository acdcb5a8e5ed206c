/*
 * Thread-level settings that GetParallelOptions turns into a parallelism degree.
 */
namespace TopDown.Thermo.Discoverer
{
    public class ThreeThreadState
    {
        public const string High = "High";
        public const string Medium = "Medium";
        public const string Low = "Low";
    }
}
