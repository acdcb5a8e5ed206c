/*
 * Copies an instrument data file's creator, creation date, name, description and path into a
 * DataFile row.
 */
using SQLite;
using TopDown.MassSpectrometry;

namespace TopDown.Dto;

[Table("DataFile")]
internal class InstrumentDataFileDto : IInstrumentDataFile {
    public static InstrumentDataFileDto Wrap(IInstrumentDataFile instrumentDataFile) {
        return new InstrumentDataFileDto {
            Creator = instrumentDataFile.Creator, 
            CreationDate = instrumentDataFile.CreationDate, 
            Name = instrumentDataFile.Name, 
            Description = instrumentDataFile.Description, 
            FilePath = instrumentDataFile.FilePath
        };
    }

    /// <summary>
    /// Wrap leaves Id at 0 and the insert assigns it.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public string Creator { get; set; } = null!;
    public DateTime CreationDate { get; set; }
    public string Name { get; set; } = null!;
    public string Description { get; set; } = null!;
    public string FilePath { get; set; } = null!;
}
