/*
 * A named parameter value tagged with its group and search names.
 */
namespace TopDown.ResultReport
{
    public interface IResultParameter
    {
        string GroupName { get; }

        string SearchName { get; }

        string Name { get;}
        
        string Value { get; }
    }
}
