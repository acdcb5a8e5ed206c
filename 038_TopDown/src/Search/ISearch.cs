using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// A named search and its parameter set.
    /// </summary>
    public interface ISearch
    {
        string Name { get; }

        IReadOnlyCollection<ISearchParameter> Parameters { get; }
    }
}
