/*
 * Turns result parameters into ResultParameter table rows. One Wrap takes an IResultParameter and
 * ties it to a result set. The other Wrap takes a plain group, name and value, and leaves both the
 * result set and the search name unset.
 */
using SQLite;
using TopDown.Database;
using TopDown.Reporting;
using TopDown.ResultReport;

namespace TopDown.Dto
{
    [Table("ResultParameter")]
    internal class ResultParameterDto
    {
        /// <summary>
        /// Only a parameter with a search name keeps the resultSetId passed in. When the search
        /// name is null or empty, the row gets a null ResultSetId.
        /// </summary>
        public static ResultParameterDto Wrap(IResultParameter parameter, int resultSetId)
        {
            return new ResultParameterDto()
            {
                ResultSetId = string.IsNullOrEmpty(parameter.SearchName) ? (int?)null : resultSetId,
                GroupName = parameter.GroupName,
                SearchName = parameter.SearchName,
                Name = parameter.Name,
                Value = parameter.Value,
            };
        }

        public static ResultParameterDto Wrap(string groupName, string name, string value)
        {
            return new ResultParameterDto() { GroupName = groupName, Name = name, Value = value };
        }

        /// <summary>
        /// Null for rows built by the three-argument Wrap, and for parameters with no search name.
        /// </summary>
        public int? ResultSetId { get; set; }

        public string GroupName { get; set; }
        public string SearchName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
