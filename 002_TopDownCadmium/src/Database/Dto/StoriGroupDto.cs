/*
 * Group row whose Id is not autoincrement, so callers must set it before insert.
 */
using SQLite;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("StoriGroup")]
    class StoriGroupDto : IStoriGroup
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string FilePath { get; set; }
        public int ScanCount { get; set; }
        public int Offset { get; set; }
    }
}
