/*
 * Holds the generated result sets together with the data file paths.
 */
using System.Collections.Generic;

namespace TopDown.ResultReport
{
    public interface IResultSetGeneratorOutput
    {
        IEnumerable<IResultSet> ResultSets { get; }        
        IEnumerable<string> DataFilePaths { get; }        
    }
}
