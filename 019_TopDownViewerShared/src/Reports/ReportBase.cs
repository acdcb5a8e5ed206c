/*
 * Shared base for reports. It holds the data-set provider, wraps its raw SQL calls, and writes
 * result rows to an .xlsx file whose path the report returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using EvleRen.OpenXml;
using TopDown.Tools;
using TopDown.Viewer.Shared.Providers;

namespace TopDown.Viewer.Shared.Reports
{
    public abstract class ReportBase
    {
        private readonly IReadOnlyDataSetProvider _provider;

        protected ReportBase(IReadOnlyDataSetProvider provider)
        {
            _provider = provider;
        }

        protected IReadOnlyDataSetProvider Provider
        {
            get
            {
                return _provider;
            }
        }

        protected object RunRawSQLSingleResult(string sql)
        {
            return Provider.RunRawSQLSingleResult(sql);
        }

        /// <summary>
        /// The whole result is loaded with ToList before the first row is yielded. Because this is
        /// an iterator, the query only runs once enumeration starts.
        /// </summary>
        protected IEnumerable<IList<object>> RunRawSQL(string sql)
        {
            foreach (var row in Provider.RunRawSQL(sql).ToList())
            {
                yield return row;
            }
        }

        protected string CreateExcelFromData(IList<IList<object>> data, IList<ExportColumn> columns)
        {
            // A new Guid on each call keeps names unique in the temp folder, and the file is left
            // there for the caller.
            string name = Path.GetTempPath() + Guid.NewGuid() + ".xlsx";

            var export = new OpenXmlExport();
            export.CreatePackage(name, columns, data);

            return name;
        }

        /// <summary>
        /// Copies every result row into a list and exports it with the given columns.
        /// </summary>
        protected string CreateExcelFromSql(string sql, string totalSql, IList<ExportColumn> columns)
        {
            IList<IList<object>> data = new List<IList<object>>();
            foreach (IList<object> row in Provider.RunRawSQL(sql).ToList())
            {
                data.Add(row);
            }

            return CreateExcelFromData(data, columns);
        }
    }
}
