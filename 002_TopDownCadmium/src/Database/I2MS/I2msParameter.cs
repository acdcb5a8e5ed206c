/*
 * Holds one named parameter value under a group name; the loader builds these from a
 * ParametersBase and inserts each one as a row.
 */
namespace TopDown.Cadmium.Database.I2MS
{
    public class I2msParameter : II2msParameter
    {
        public I2msParameter(string groupName, string name, string value)
        {
            GroupName = groupName;
            Name = name;
            Value = value;
        }

        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
