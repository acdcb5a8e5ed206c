// Stand-in for the instrument vendor's CommonCore data SDK (raw-file data).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>One column of a status log, tune or trailer extra record: label, type and format.</summary>
    public class HeaderItem : IHeaderItem
    {
        public HeaderItem()
        {
            Label = string.Empty;
            DataType = GenericDataTypes.NULL;
        }

        public HeaderItem(string label, GenericDataTypes dataType, int stringLengthOrPrecision, bool isScientificNotation)
        {
            Label = label;
            DataType = dataType;
            StringLengthOrPrecision = stringLengthOrPrecision;
            IsScientificNotation = isScientificNotation;
        }

        public string Label { get; set; }

        public GenericDataTypes DataType { get; set; }

        public int StringLengthOrPrecision { get; set; }

        public bool IsScientificNotation { get; set; }
    }
}
