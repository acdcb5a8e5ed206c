/*
 * Lists all entry accessions and builds result sets with an accession mapper, reporting progress.
 */
using System.Collections.Generic;

namespace TopDown.ResultReport
{
    public interface IResultSetGenerator : INotifyProgressUpdated
    {
        IEnumerable<string> GetAllEntryAccessions();

        IResultSetGeneratorOutput Generate(IAccessionMapper mapper);
    }
}
