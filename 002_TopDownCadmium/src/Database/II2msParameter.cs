/*
 * A named parameter value that belongs to a named group.
 */
namespace TopDown.Cadmium.Database;

public interface II2msParameter
{
    string GroupName { get; }
    string Name { get; }
    string Value { get; }
}
