/*
 * Read-only record of one named parameter value, tagged with its group name and search name; all
 * four values are strings set in the constructor.
 */
namespace TopDown.Reporting;

public class ResultParameter : IResultParameter
{
    public ResultParameter(string groupName, string searchName, string name, string value)
    {
        GroupName = groupName;
        SearchName = searchName;
        Name = name;
        Value = value;
    }

    public string GroupName { get; }
    public string SearchName { get; }
    public string Name { get; }
    public string Value { get; }
}
