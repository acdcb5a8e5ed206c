/*
 * A single line of log text with its timestamp.
 */
namespace TopDown.Cadmium.Database;

public interface ILogLine
{ 
    DateTime DateStamp { get; }
    string Line { get; }
}
