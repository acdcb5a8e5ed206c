/*
 * Stores named string settings, grouped by GroupName, in the Parameter table. It is filled either
 * from an II2msParameter or from three raw strings. Values are kept as text whatever their type,
 * and Id is assigned on insert.
 */
using SQLite;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("Parameter")]
    class I2msParameterDto : II2msParameter
    {
        public static I2msParameterDto Wrap(II2msParameter parameter)
        {
            return new I2msParameterDto
            {
                GroupName = parameter.GroupName,
                Name = parameter.Name,
                Value = parameter.Value
            };
        }

        public static I2msParameterDto Wrap(string groupName, string name, string value)
        {
            return new I2msParameterDto
            {
                GroupName = groupName,
                Name = name,
                Value = value
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        #endregion
    }
}
