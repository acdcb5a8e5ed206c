using System.Collections.Generic;

namespace TopDown.IO
{
  public interface IProteinEntryFileParser
  {
    ProteinDatabaseSummary GetSummary(string path);
    ProteinDatabaseSummary GetSummaryText(string text);
  }

  /// <summary>
  /// Covariant T lets a parser of derived entries be used where a parser of base entries is
  /// expected.
  /// </summary>
  public interface IProteinEntryFileParser<out T> : IProteinEntryFileParser
  {
    IEnumerable<T> Parse(string path);
    IEnumerable<T> ParseText(string path);
  }
}
