/*
 * Parses instrument file names of the form date_user_project, followed by optional custom fields,
 * and labels the custom fields that vary across a set of files. GetInstrumentFileSetInfo parses
 * each name, groups files by value at each custom-field position, and asks GetFieldHeader for a
 * label for every position with more than one distinct value. A counter passed by reference across
 * those calls numbers the fields that match no known tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TopDown.NamingConvention
{
    public class InstrumentFileNameParser
    {
        public const string BlockHeader = "Block";
        public const string BioRepHeader = "Bio Rep";
        public const string TechRepHeader = "Tech Rep";
        public const string TreatmentPrefixHeader = "Treatment";
        public const string FactorPrefixHeader = "Factor";

        public const string BlockTag = "block";
        public const string BioRepTag = "biorep";
        public const string TechRepTag = "techrep";

        public const char Separator = '_';

        public InstrumentFileNameInfo GetBasicInstrumentFileInfo(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("File name can't be null or empty.", nameof(fileName));
            }

            // Only the last extension is removed and any directory part is dropped, so a full path
            // works as input.
            string rawFileName = Path.GetFileNameWithoutExtension(fileName);
            var parts = rawFileName.Split(Separator);

            // For example, DATE_user_proj_block1_biorep2 splits into five parts: three fixed ones
            // and two custom fields.
            if (parts.Length < 3)
            {
                throw new InvalidInstrumentFileNameException(fileName + " has invalid name.");
            }



            DateTime date;
            // The first part must parse exactly as yyyyMMdd under the invariant culture.
            if (!DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                throw new InvalidInstrumentFileNameException(fileName + " has improperly formatted date.");
            }

            var user = parts[1];
            var proj = parts[2];

            var result = new InstrumentFileNameInfo(date, user, proj);

            // With exactly three parts CustomFieldList stays null rather than empty, so callers
            // must test for null.
            if (parts.Length > 3)
            {
                result.CustomFieldList = new List<string>();
                for (int i = 3; i < parts.Length; i++)
                {
                    result.CustomFieldList.Add(parts[i]);
                }
            }

            return result;
        }

        public InstrumentFileSetInfo GetInstrumentFileSetInfo(FileInfo[] fileInfos)
        {
            if (fileInfos == null || fileInfos.Length == 0)
            {
                throw new ArgumentException("Must include at last one file in the collection.", nameof(fileInfos));
            }

            var result = new InstrumentFileSetInfo();

            // -1 marks that no file has been parsed yet; the first file fixes how many custom
            // fields every other file must have.
            int customFieldCount = -1;
            Dictionary<string, ICollection<FileInfo>>[] fileGrouping = null;
            foreach (var fileInfo in fileInfos)
            {
                var info = GetBasicInstrumentFileInfo(fileInfo.Name);

                if (customFieldCount < 0)
                {
                    customFieldCount = info.CustomFieldList?.Count ?? 0;
                    fileGrouping = new Dictionary<string, ICollection<FileInfo>>[customFieldCount];
                    for (int i = 0; i < fileGrouping.Length; i++)
                    {
                        fileGrouping[i] = new Dictionary<string, ICollection<FileInfo>>();
                    }
                }

                // A mismatch, such as three custom fields after a file with two, aborts the whole
                // set; a null list counts as zero.
                if ((info.CustomFieldList?.Count ?? 0) != customFieldCount)
                {
                    throw new InvalidInstrumentFileNameException("Input files do not contain same number of fields.");
                }

                result.FileInfos.Add(fileInfo);
                result.FileNameInfos.Add(info);

                for (int i = 0; i < customFieldCount; i++)
                {
                    // Values are compared case-sensitively, so block1 and Block1 form separate
                    // groups.
                    if (!fileGrouping[i].ContainsKey(info.CustomFieldList[i]))
                    {
                        fileGrouping[i].Add(info.CustomFieldList[i], new List<FileInfo>());
                    }
                    fileGrouping[i][info.CustomFieldList[i]].Add(fileInfo);
                }
            }

            if (fileGrouping != null)
            {
                // If no position has more than one value, VariableFieldHeaders stays null and
                // HasVariableFields is false.
                if (fileGrouping.Any(x => x.Count > 1))
                {
                    int unknownFieldCount = 0;
                    // The whole name of each file is searched, so _techrep anywhere in any one
                    // file makes every unknown field a treatment.
                    bool isQuant = fileInfos.Any(x => x.Name.Contains("_techrep",
                        StringComparison.OrdinalIgnoreCase));

                    result.VariableFieldHeaders = new List<InstrumentFileHeaderInfo>();
                    for (int i = 0; i < fileGrouping.Length; i++)
                    {
                        // A position whose value is the same in every file gets no header.
                        // CustomFieldIndex keeps the original position, so skipped positions leave
                        // gaps.
                        if (fileGrouping[i].Count > 1)
                        {
                            result.VariableFieldHeaders.Add(GetFieldHeader(fileGrouping[i], i, ref unknownFieldCount,
                                isQuant));
                        }
                    }
                }
            }
            return result;
        }

        private InstrumentFileHeaderInfo GetFieldHeader(Dictionary<string, ICollection<FileInfo>> fieldValues,
            int customFieldIndex, ref int unknownFieldCount, bool isQuant)
        {
            return new InstrumentFileHeaderInfo(GetFieldHeader(fieldValues.Keys, ref unknownFieldCount, isQuant),
               customFieldIndex, fieldValues.Select(x => new InstrumentFileHeaderValueInfo(x.Key, x.Value)).ToList());
        }

        private string GetFieldHeader(ICollection<string> fieldValues, ref int unknownFieldCount, bool isQuant)
        {
            // Tags are tried in the order block, biorep, techrep, and one value with the prefix is
            // enough, so a field holding block1 and biorep1 is labelled Block.
            if (fieldValues.Any(x => x.StartsWith(BlockTag, StringComparison.OrdinalIgnoreCase)))
            {
                return BlockHeader;
            }

            if (fieldValues.Any(x => x.StartsWith(BioRepTag, StringComparison.OrdinalIgnoreCase)))
            {
                return BioRepHeader;
            }

            if (fieldValues.Any(x => x.StartsWith(TechRepTag, StringComparison.OrdinalIgnoreCase)))
            {
                return TechRepHeader;
            }

            // Only unrecognised fields advance the shared counter, so with fields [block1, X, Y],
            // X becomes Factor 1 and Y becomes Factor 2.
            unknownFieldCount++;
            if (isQuant)
            {
                // In quant sets the first unknown field is plain Treatment, and later ones are
                // Treatment 2, Treatment 3 and so on.
                if (unknownFieldCount == 1)
                {
                    return TreatmentPrefixHeader;
                }

                return $"{TreatmentPrefixHeader} {unknownFieldCount}";
            }

            return $"{FactorPrefixHeader} {unknownFieldCount}";
        }
    }
}
