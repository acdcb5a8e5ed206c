/*
 * Stores one key and value from a search's parameters in the SearchParameter table, tagged with
 * the owning search id. The class implements ISearchParameter, so rows read back can be used as
 * parameters directly.
 */
using SQLite;
using TopDown.Database;
using TopDown.Search;

namespace TopDown.Dto
{
    [Table("SearchParameter")]
    internal class SearchParameterDto : ISearchParameter
    {
        public static SearchParameterDto Wrap(ISearchParameter param, int searchId)
        {
            return new SearchParameterDto()
            {
                SearchId = searchId,
                Key = param.Key,
                Value = param.Value
            };
        }

        public int SearchId { get; set; }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
