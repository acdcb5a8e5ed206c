/*
 * Holds one key and value text pair of database metadata.
 */
namespace TopDown.Annotator.Shared
{
    public class DatabaseMetadataRow
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
