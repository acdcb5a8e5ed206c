/*
 * Records one pairing of a target and a search as a SearchInstance row. Each row gets its own
 * auto-increment Id, so nothing here stops the same pair from being stored twice.
 */
using SQLite;
using TopDown.Database;
using TopDown.Search;

namespace TopDown.Dto
{
    [Table("SearchInstance")]
    internal class SearchInstanceDto
    {
        public static SearchInstanceDto Wrap(int targetId, int searchId)
        {
            var a = new SearchInstanceDto()
            {
                TargetId = targetId,
                SearchId = searchId
            };

            return a;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int TargetId { get; set; }
        public int SearchId { get; set; }
    }
}
