/*
 * Pairs the result sets a generator produced with the data file paths; both sequences are kept as
 * given, so a lazy sequence is run again on each enumeration.
 */
using System.Collections.Generic;

namespace TopDown.Reporting;

public class ResultSetGeneratorOutput : IResultSetGeneratorOutput
{
    public ResultSetGeneratorOutput(IEnumerable<IResultSet> resultSets, IEnumerable<string> dataFilePaths)
    {
        ResultSets = resultSets;
        DataFilePaths = dataFilePaths;
    }

    public IEnumerable<IResultSet> ResultSets { get; }
    public IEnumerable<string> DataFilePaths { get; }
}
