/*
 * Holds the parsed parts of an instrument file name: date, user, project and any further
 * underscore-separated fields in order. The custom list stays null when there are none.
 */
using System;
using System.Collections.Generic;

namespace TopDown.NamingConvention
{
    public class InstrumentFileNameInfo
    {
        public InstrumentFileNameInfo(DateTime date, string user, string project, List<string> customFieldList = null)
        {
            Date = date;
            User = user;
            Project = project;
            CustomFieldList = customFieldList;
        }

        public DateTime Date { get; set; }
        public string User { get; set; }
        public string Project { get; set; }
        public List<string> CustomFieldList { get; set; }
    }
}
