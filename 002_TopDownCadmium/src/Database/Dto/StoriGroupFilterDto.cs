/*
 * Stores one include or exclude range, from Start to End, for a group. The kind of range is held
 * as free text in Type. Wrap copies every field but Id, which is assigned on insert.
 */
using SQLite;
using System;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("StoriGroupFilter")]
    class StoriGroupFilterDto : IStoriGroupFilter
    {
        public static StoriGroupFilterDto Wrap(IStoriGroupFilter storiGroup)
        {
            return new StoriGroupFilterDto
            {
                StoriGroupId = storiGroup.StoriGroupId,
                Type = storiGroup.Type,
                IsInclude = storiGroup.IsInclude,
                Start = storiGroup.Start,
                End = storiGroup.End,
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        [Indexed] public int StoriGroupId { get; set; }
        public string Type { get; set; }
        public bool IsInclude { get; set; }
        public double Start { get; set; }
        public double End { get; set; }

        #endregion
    }
}
