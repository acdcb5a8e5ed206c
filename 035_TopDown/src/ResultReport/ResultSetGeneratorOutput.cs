/*
 * Holds result sets and data file paths, set through the constructor or later through public
 * setters; the parameterless constructor leaves both null, and sequences are stored as given, not
 * enumerated.
 */
using System.Collections.Generic;

namespace TopDown.ResultReport
{
    public class ResultSetGeneratorOutput: IResultSetGeneratorOutput
    {
        public ResultSetGeneratorOutput()
        {
        }

        public ResultSetGeneratorOutput(IEnumerable<IResultSet> resultSets, IEnumerable<string> dataFilePaths)
        {
            ResultSets = resultSets;
            DataFilePaths = dataFilePaths;
        }

        public IEnumerable<IResultSet> ResultSets { get; set; }
        
        public IEnumerable<string> DataFilePaths { get; set; }
    }
}
