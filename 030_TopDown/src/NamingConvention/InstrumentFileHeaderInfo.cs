/*
 * Describes one varying custom field of instrument file names: its header label, its index among
 * the custom fields after date, user and project, and each distinct value with its files.
 */
using System.Collections.Generic;

namespace TopDown.NamingConvention
{
    public class InstrumentFileHeaderInfo: IHasName
    {
        public InstrumentFileHeaderInfo(string name, int customFieldIndex, ICollection<InstrumentFileHeaderValueInfo> possibleValues)
        {
            Name = name;
            CustomFieldIndex = customFieldIndex;
            PossibleValues = possibleValues;
        }

        public string Name { get; }
        public int CustomFieldIndex { get; }

        public ICollection<InstrumentFileHeaderValueInfo> PossibleValues { get; }
    }
}
