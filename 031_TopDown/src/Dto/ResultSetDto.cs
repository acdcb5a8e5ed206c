/*
 * Copies the name and active flag of an IResultSet into a ResultSet row. Id stays zero until
 * SQLite assigns it on insert, because it is an auto-increment primary key.
 */
using SQLite;
using TopDown.Database;
using TopDown.Reporting;
using TopDown.ResultReport;

namespace TopDown.Dto
{
    [Table("ResultSet")]
    internal class ResultSetDto
    {
        public static ResultSetDto Wrap(IResultSet resultSet)
        {
            var a = new ResultSetDto()
            {
                Name = resultSet.Name,
                IsActive = resultSet.IsActive,
            };

            return a;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
