/*
 * Describes a search by its name and a read-only collection of search parameters, both set once in
 * the constructor; it carries no search logic of its own.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using TopDown.Results;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class SearchSimple : ISearch, IHasName
    {
        public SearchSimple(string name, IReadOnlyCollection<ISearchParameter> parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }

        public IReadOnlyCollection<ISearchParameter> Parameters { get; }
    }
}
