/*
 * Declares parsers that summarize a protein database from a file path or from raw text, and can be
 * cancelled.
 */
using System.Collections.Generic;
using System.Threading;

namespace TopDown.IO
{
  public interface IProteinEntryFileParser
  {
    IProteinDatabaseSummary GetSummary(string path, CancellationToken token = default);
    IProteinDatabaseSummary GetSummaryText(string text, CancellationToken token = default);
  }

  /// <summary>
  /// Because T is covariant, a parser of a derived entry type can be used where a parser of its
  /// base type is expected.
  /// </summary>
  public interface IProteinEntryFileParser<out T> : IProteinEntryFileParser
  {
    IEnumerable<T> Parse(string path);
    IEnumerable<T> ParseText(string path);
  }
}
