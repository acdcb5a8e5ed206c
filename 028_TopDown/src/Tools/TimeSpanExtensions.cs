using System;

namespace TopDown.Tools
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// The span as hours, minutes and seconds, e.g. "1 h 2 min 3.4 s"; spans under a minute give
        /// only the seconds.
        /// </summary>
        public static string TimeSpanToReadableString(this TimeSpan span)
        {
            if (span.TotalMinutes < 1)
            {
                return string.Format("{0:0.0} s", span.TotalSeconds);
            }
            if (span.TotalHours < 1)
            {
                return string.Format("{0} min {1:0.0} s", span.Minutes, span.Seconds + span.Milliseconds / 1000.0);
            }
            return string.Format("{0} h {1} min {2:0.0} s", (int)span.TotalHours, span.Minutes, span.Seconds + span.Milliseconds / 1000.0);
        }
    }
}
