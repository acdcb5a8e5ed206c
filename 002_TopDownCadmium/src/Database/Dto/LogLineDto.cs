/*
 * Timestamped log text stored as rows of the LogLine table; Id is assigned on insert.
 */
using SQLite;
using System;
using TopDown.Cadmium.IO;

namespace TopDown.Cadmium.Database.Dto
{
    [Table("LogLine")]
    class LogLineDto : ILogLine
    {
        public static LogLineDto Wrap(ILogLine logLine)
        {
            return new LogLineDto
            {
                DateStamp = logLine.DateStamp,
                Line = logLine.Line,
            };
        }

        #region Properties

        [PrimaryKey, AutoIncrement] public int Id { get; set; }
        public DateTime DateStamp { get; set; }
        public string Line { get; set; }

        #endregion
    }
}
