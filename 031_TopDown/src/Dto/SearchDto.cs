/*
 * Maps an ISearch to a Search row that holds only its name. The Id comes from the auto-increment
 * primary key when the row is inserted.
 */
using SQLite;
using TopDown.Database;
using TopDown.Search;

namespace TopDown.Dto
{
    [Table("Search")]
    internal class SearchDto
    {
        public static SearchDto Wrap(ISearch search)
        {
            var a = new SearchDto()
            {
                Name = search.Name,
            };

            return a;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
