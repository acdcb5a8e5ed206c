/*
 * Manages the versioned schema of the I2MS SQLite database. EnsureSchema declares one table per
 * DTO, and Update applies ordered migration steps. Each step runs when the currentVersion passed
 * in is below that step's version, so an old database passes through every later step in ascending
 * order. The version 1.7 step registers a custom SQLite aggregate, built from Stdev and
 * StdevFinal, so it can compute per-charge slope spread inside a single SQL statement.
 */
using MathNet.Numerics.Statistics;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using TopDown.Cadmium.Database.Dto;

namespace TopDown.Cadmium.Database.I2MS
{
    public class SQLiteI2msDatabaseAdmin : DatabaseAdministrationBase
    {
        public static string VersionKeyStatic = "i2ms_version";
        /// <summary>
        /// Raise this whenever a new step is added to Update; the steps themselves compare against
        /// their own literal versions.
        /// </summary>
        public static Version VersionStatic = new Version(1, 15);

        public SQLiteI2msDatabaseAdmin(string databasePath) : base(databasePath) { }
        public SQLiteI2msDatabaseAdmin(SQLiteConnection conn) : base(conn) { }

        public override string VersionKey => VersionKeyStatic;
        public override Version Version => VersionStatic;


        /// <summary>
        /// For a table that already exists, sqlite-net's CreateTable adds any columns that are
        /// missing rather than recreating the table.
        /// </summary>
        protected override void EnsureSchema(SQLiteConnection conn)
        {
            conn.CreateTable<ScanIonCountDto>();
            conn.CreateTable<I2msIonDto>();
            conn.CreateTable<CalibrationChargeStateDto>();
            conn.CreateTable<I2msParameterDto>();
            conn.CreateTable<LogLineDto>();
            conn.CreateTable<StoriGroupDto>();
            conn.CreateTable<StoriGroupFilterDto>();
            conn.CreateTable<StoriGroupScanInfoRangeDto>();
            conn.CreateTable<ThresholdAggregateDto>();
            conn.CreateTable<RejectedIonDto>();
        }

        protected override void Update(SQLiteConnection conn, Version currentVersion)
        {
            // The base class steps run before any of the I2MS-specific steps below.
            base.Update(conn, currentVersion);

            if (currentVersion < new Version(1, 1))
            {
                conn.Execute(@"update Ion set ScanNumber = Scan;");
            }

            // The string "1.2" parses to the same Version as new Version(1, 2). The step builds
            // one ScanIonCount row per scan from the Ion table, with StoriGroupId fixed at 1. For
            // example, a scan with three ions with slopes 0, 2 and 5 and charges 0, 0 and 3 gets
            // Total 3, Preprocessed 3, Processed 2 and ChargeAssigned 1. The insert matches
            // columns by position, so the select aliases have no effect.
            if (currentVersion < new Version("1.2"))
            {
                conn.Execute(@"
                    insert into ScanIonCount (Id, StoriGroupId, ScanNumber, Total, Preprocessed, Processed, ChargeAssigned)
                    select i.ScanNumber as Id, 
                           1, 
                           i.ScanNumber as ScanNumber, 
                           count(*) as Total, 
                           count(*) as Preprocessed, 
                           sum(case when i.Slope > 0 Then 1 else 0 end) as ProcessedCount, 
                           sum(case when i.Charge > 0 Then 1 else 0 end) as ChargedCount
                    from Ion i 
                    group by i.ScanNumber 
                    order by i.ScanNumber;");

                // This runs after the counts above, so the removed zero-slope ions are still
                // included in Total and Preprocessed.
                conn.Execute("DELETE FROM Ion WHERE Slope = 0;");
            }

            if (currentVersion < new Version(1, 4))
            {
                conn.Execute(@"update ScanIonCount set Total = Preprocessed;");
            }

            // Create default group Id
            if (currentVersion < new Version(1, 5))
            {
                // Id 1 matches the StoriGroupId that the 1.2 step gave to every scan count.
                conn.Insert(new StoriGroupDto() { Id = 1, FilePath = string.Empty });
            }

            if (currentVersion < new Version(1, 6, 1))
            {
                // The column name is backquoted because order is an SQL keyword.
                conn.Execute(@"update ThresholdAggregate set IsChargeAssignment = true where `order` >= 12;");
            }

            if (currentVersion < new Version(1, 6, 2))
            {
                conn.Execute($"update ThresholdAggregate set Name = Description;");
            }

            if (currentVersion < new Version(1, 7))
            {
                var data = new List<double>();
                // Registers a one-argument aggregate named stdev. The same list is passed as user
                // data to every call: Stdev appends one value per row, and StdevFinal produces the
                // result for each group.
                raw.sqlite3_create_function(conn.Handle, "stdev", 1, data, Stdev, StdevFinal);

                // Produces one row per charge, with Id equal to the charge, the mean slope and the
                // slope spread. Because the insert has no column list, the table's column order
                // must match the select.
                conn.Execute(@"
                    insert into CalibrationChargeState
                    select i.Charge as Id,
                           i.Charge, 
                           avg(i.Slope) as Slope, 
                           stdev(i.Slope) as StandardDeviation
                    from CalibrationIon i
                    group by i.Charge;");
            }

            if (currentVersion < new Version(1, 8))
            {
                conn.Execute("update Ion set IsMultiIonProduct = 0;");
            }

            if (currentVersion < new Version(1, 9))
            {
                //Find last scan in each storigroup
                conn.Execute(@"
                    update StoriGroup
                    set ScanCount = (select Max(ScanIonCount.ScanNumber)
                    from ScanIonCount
                    where ScanIonCount.StoriGroupId = StoriGroup.Id)");

                // ScanCount now holds each group's highest scan number from the statement above;
                // the loop below turns these into running offsets.
                var sql = @"
                    select 
                        g.Id as Id,
                        g.FilePath as FilePath,
                        g.ScanCount as ScanCount
                    from StoriGroup g
                    ORDER BY g.Id";

                var storigroups = conn.Query<StoriGroupInfo>(sql);

                // Offsets accumulate in Id order. For example, groups with ScanCount 100, 50 and
                // 80 get Offset 0, 100 and 150.
                int offset = 0;
                for (var i = 0; i < storigroups.Count; i++)
                {
                    conn.Execute(@"
                    update StoriGroup
                    set Offset = ?
                    where Id = ?", offset, storigroups[i].Id);

                    offset += storigroups[i].ScanCount;
                }
            }

            if (currentVersion < new Version(1, 10))
            {
                conn.Execute($@"update Ion set InverseInjectionTimeSeconds = 1.0;");
            }

            if (currentVersion < new Version(1, 14))
            {
                var sql = @"select * from StoriGroup;";
                var storigroups = conn.Query<StoriGroupInfo>(sql);

                // The offset is reset to 0 only when exactly one group exists; databases with
                // several groups keep their cumulative offsets.
                if (storigroups.Count == 1)
                {
                    conn.Execute($@"update StoriGroup set Offset = 0;");
                }
            }
        }

        /// <summary>
        /// Runs once per row in a group and appends the argument, read as a double, to the shared
        /// list.
        /// </summary>
        private void Stdev(sqlite3_context ctx, object user_data, sqlite3_value[] args)
        {
            if (user_data is List<double> data)
            {
                data.Add(raw.sqlite3_value_double(args[0]));
            }
        }

        /// <summary>
        /// Runs once per group. With two or more values it returns the MathNet sample standard
        /// deviation; with fewer it returns 0. It then clears the shared list so the next group
        /// starts empty.
        /// </summary>
        private void StdevFinal(sqlite3_context ctx, object user_data)
        {
            if (user_data is List<double> data)
            {
                if (data.Count > 1)
                {
                    var stdev = MathNet.Numerics.Statistics.Statistics.StandardDeviation(data);
                    raw.sqlite3_result_double(ctx, stdev);
                }
                else
                {
                    raw.sqlite3_result_double(ctx, 0);
                }

                data.Clear();
            }
        }

        /// <summary>
        /// This is the row shape for the migration queries, and sqlite-net fills it by column name.
        /// </summary>
        private class StoriGroupInfo
        {
            public int Id { get; set; }
            public string FilePath { get; set; }
            public int ScanCount { get; set; }
            public int Offset { get; set; }
        }
    }
}
