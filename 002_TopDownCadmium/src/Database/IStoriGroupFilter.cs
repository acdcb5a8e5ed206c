/*
 * A mutable include-or-exclude filter over a Start–End range, typed by a string, for one group.
 */
namespace TopDown.Cadmium.Database;

public interface IStoriGroupFilter
{
    int StoriGroupId { get; set; }
    string Type { get; set; }
    bool IsInclude { get; set; }
    double Start { get; set; }
    double End { get; set; }
}
