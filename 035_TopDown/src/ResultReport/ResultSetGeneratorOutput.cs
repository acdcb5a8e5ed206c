using System.Collections.Generic;

namespace TopDown.ResultReport
{
    /// <summary>
    /// Plain holder for generator output; both sequences stay null until set.
    /// </summary>
    public class ResultSetGeneratorOutput: IResultSetGeneratorOutput
    {
        public IEnumerable<IResultSet> ResultSets { get; set; }
        
        public IEnumerable<string> DataFilePaths { get; set; }
    }
}
