using System;

namespace TopDown.SpectralProcessing
{
    /// <summary>
    /// Closed interval of any comparable value, e.g. an m/z window or a span of scan numbers.
    /// Both ends are included.
    /// </summary>
    public readonly struct Range<T> where T : IComparable<T>
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; }

        public T Maximum { get; }

        /// <summary>
        /// True when the value lies on or between the two ends.
        /// </summary>
        public bool ContainsValue(T value) => Minimum.CompareTo(value) <= 0 && value.CompareTo(Maximum) <= 0;

        public override string ToString() => $"[{Minimum}-{Maximum}]";
    }
}
