/*
 * Records one filter applied to a group: a type name, whether it includes or excludes, and a Start
 * to End range of values. The loader inserts these as rows.
 */
using System;

namespace TopDown.Cadmium.Database.I2MS
{
    public class StoriGroupFilter : IStoriGroupFilter
    {
        public StoriGroupFilter(int storiGroupId, string type, bool isInclude, double start, double end)
        {
            StoriGroupId = storiGroupId;
            Type = type;
            IsInclude = isInclude;
            Start = start;
            End = end;
        }

        public int StoriGroupId { get; set; }
        public string Type { get; set; }
        public bool IsInclude { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
    }
}
