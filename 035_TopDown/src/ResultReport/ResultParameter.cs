/*
 * Holds one result parameter; the constructor sets the group, search name, name and value once,
 * and the get-only properties keep them fixed afterwards.
 */
namespace TopDown.ResultReport
{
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
}
