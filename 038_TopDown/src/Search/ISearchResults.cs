using System.Collections.Generic;

namespace TopDown.Search
{
    /// <summary>
    /// The parameters of a search and the target/hit pairs it produced.
    /// </summary>
    public interface ISearchResults
    {
        IParametersBase SearchParameters { get; }

        ICollection<ITargetHitsPair> TargetHitsPairs { get; }
    }
}
