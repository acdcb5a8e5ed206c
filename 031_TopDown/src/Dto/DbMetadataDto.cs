/*
 * Key-value row of DbMetadata. The key, stored as column MetadataKey, is the primary key.
 */
using SQLite;

namespace TopDown.Dto;

[Table("DbMetadata")]
internal class DbMetadataDto {
    [Column("MetadataKey"), PrimaryKey]
    public string Key { get; set; }

    public string Value { get; set; }
}
