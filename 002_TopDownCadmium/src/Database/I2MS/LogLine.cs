/*
 * Pairs a timestamp with one line of log text; the loader inserts each one as a row.
 */
using System;

namespace TopDown.Cadmium.Database.I2MS
{
    public class LogLine : ILogLine   
    {
        public LogLine(DateTime dateStamp, string line)
        {
            DateStamp = dateStamp;
            Line = line;
        }

        public DateTime DateStamp { get; set; }
        public string Line { get; set; }
    }
}
