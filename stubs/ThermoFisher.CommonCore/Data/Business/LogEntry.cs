// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One log record as text: a label and a formatted value per column.</summary>
    public class LogEntry
    {
        public LogEntry(string[] labels, string[] values)
        {
            Labels = labels;
            Values = values;
        }

        public string[] Labels { get; }
        public string[] Values { get; }
        public int Length { get { return Labels.Length; } }
    }
}
