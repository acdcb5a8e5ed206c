/*
 * Row of the Factor table with an auto-assigned id, name, description, integer level and active
 * flag.
 */
using SQLite;

namespace TopDown.Dto;

[Table("Factor")]
internal class FactorDto {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string Description { get; set; } = null!;

    public int Level { get; set; }

    public bool Active { get; set; }
}
