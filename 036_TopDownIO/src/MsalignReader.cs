/*
 * Reads msalign-format text, from a file or a string, into a list of targets, one for each block
 * that ends with an END IONS line. Parse and ParseText only open a reader and hand it to ParseAux.
 * ParseAux walks the lines, fills local per-block fields from KEY=value lines, and treats any
 * other line as a tab-separated fragment peak. BEGIN IONS resets every field. END IONS checks that
 * the required fields are set, throwing a TopDownException that lists each missing one, and then
 * adds a target. ParseScanNumbers turns tab-separated scan lists into integers for the scan keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TopDown.IO.Msalign;
using TopDown.Search;

namespace TopDown.IO;
public class MsalignReader
{
    /// <summary>
    /// The file stream and reader are disposed only after the awaited ParseAux has built the
    /// complete list, so the returned targets do not depend on the open file.
    /// </summary>
    public async Task<IEnumerable<ITarget>> Parse(string path)
    {
        using FileStream fs = File.OpenRead(path);
        using StreamReader reader = new(fs);
        return await ParseAux(reader);
    }

    public async Task<IEnumerable<ITarget>> ParseText(string text)
    {
        using StringReader reader = new(text);
        return await ParseAux(reader);
    }

    /// <summary>
    /// Targets come back in the order their END IONS lines appear, and a block with no END IONS
    /// line produces no target. Read and format errors propagate to the caller.
    /// </summary>
    private async Task<IEnumerable<ITarget>> ParseAux(TextReader reader)
    {
        // Per-block state: a null or empty value means that key has not been seen since the last
        // BEGIN IONS.
        List<MsalignTarget> targets = [];
        string fragmentationMethodId = string.Empty;
        string filename = string.Empty;
        int? targetId = null;
        int? precursorId = null;
        int? fractionId = null;
        int? level = null;
        int? precursorCharge = null;
        double? fragmentSetRetentionTime = null;
        double? precursorMz = null;
        double? precursorMass = null;
        double? precursorIntensity = null;
        ICollection<int>? precursorScans = null;
        ICollection<int>? fragmentScans = null;
        List<Tuple<double, double, int>>? fragments = null;

        string? line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            // Lines starting with '#' and empty lines are skipped before any key is checked.
            if (!line.StartsWith('#') && !string.IsNullOrEmpty(line))
            {
                // The split is on every '=', and only lineParts[1] is used, so a value containing
                // '=' is cut at its first '='; for example, FILE_NAME=a=b stores "a".
                string[] lineParts = line.Split('=');

                if (line.StartsWith("END IONS"))
                {
                    // The filename and the fragment list are not required: an empty filename is
                    // passed through, and a block with no peak lines gets an empty fragment list.
                    if (precursorMass == null || precursorIntensity == null || precursorCharge == null || precursorMz == null ||
                       precursorId == null || string.IsNullOrEmpty(fragmentationMethodId) || fragmentScans == null ||
                       fragmentSetRetentionTime == null || targetId == null || fractionId == null || precursorScans == null || level == null)
                    {
                        // One message is collected per missing field and joined with ", " into a
                        // single exception. For example, a block lacking only ID= and LEVEL=
                        // yields "Target Id is null, Level is null".
                        List<string> sb = [];

                        if (targetId == null)
                        {
                            sb.Add("Target Id is null");
                        }

                        if (fractionId == null)
                        {
                            sb.Add("Fraction Id is null");
                        }

                        if (precursorId == null)
                        {
                            sb.Add("Precursor Id is null");
                        }

                        if (precursorScans == null)
                        {
                            sb.Add("Precursor Scans is null");
                        }

                        if (precursorMass == null)
                        {
                            sb.Add("Precursor Mass is null");
                        }

                        if (precursorIntensity == null)
                        {
                            sb.Add("Precursor Intensity is null");
                        }

                        if (precursorCharge == null)
                        {
                            sb.Add("Precursor Charge is null");
                        }

                        if (precursorMz == null)
                        {
                            sb.Add("Precursor Mz is null");
                        }

                        if (string.IsNullOrEmpty(fragmentationMethodId))
                        {
                            sb.Add("Fragmentation Method Id is missing");
                        }

                        if (fragmentScans == null)
                        {
                            sb.Add("Fragment Scans is null");
                        }

                        if (fragmentSetRetentionTime == null)
                        {
                            sb.Add("Fragment Set Retention Time is null");
                        }

                        if (level == null)
                        {
                            sb.Add("Level is null");
                        }

                        throw new TopDownException(string.Join(", ", sb));
                    }

                    // The retention time is passed as the nullable value itself rather than
                    // through .Value, unlike the other numeric fields.
                    targets.Add(new MsalignTarget(targetId.Value, fractionId.Value, filename, fragmentScans, fragmentSetRetentionTime, level!.Value,
                        fragmentationMethodId, precursorId.Value, precursorScans, precursorMz.Value, precursorCharge.Value, precursorMass.Value,
                        precursorIntensity.Value, fragments ?? []));
                }
                else if (line.StartsWith("BEGIN IONS"))
                {
                    // Clearing everything here keeps values from the previous block out of this
                    // one, and it also discards any keys or peaks read before the first BEGIN
                    // IONS.
                    filename = string.Empty;
                    targetId = null;
                    precursorId = null;
                    precursorScans = null;
                    precursorMz = null;
                    precursorCharge = null;
                    precursorMass = null;
                    precursorIntensity = null;
                    fractionId = null;
                    fragmentSetRetentionTime = null;
                    fragments = null;
                    fragmentScans = null;
                    fragmentationMethodId = string.Empty;
                    level = null;
                }
                else if (line.StartsWith("SCANS="))
                {
                    try
                    {
                        // SCANS= only sets a one-element list when no fragment scans exist yet in
                        // this block, so an earlier FRAGMENT_SCANS= line wins over it, while a
                        // later FRAGMENT_SCANS= line replaces it.
                        fragmentScans ??= [Convert.ToInt32(lineParts[1])];
                    }
                    catch(FormatException ex)
                    {
                        throw new TopDownException("FormatException parsing MS2 Scans" + lineParts[1] + "." + ex.Message, ex);
                    }
                    catch(Exception ex)
                    {
                        throw new TopDownException("Exception parsing MS2 Scans" + lineParts[1] + "." + ex.Message, ex);
                    }
                }
                else if (line.StartsWith("FRAGMENT_SCANS="))
                {
                    // The existing collection is cleared and refilled rather than appended to, so
                    // the last FRAGMENT_SCANS= line in a block wins.
                    fragmentScans = ParseScanNumbers(fragmentScans, lineParts[1]);
                }
                else if (line.StartsWith("RETENTION_TIME="))
                {
                    fragmentSetRetentionTime = Convert.ToDouble(lineParts[1]);
                }
                else if (line.StartsWith("ACTIVATION="))
                {
                    fragmentationMethodId = lineParts[1];
                }
                else if (line.StartsWith("MS_ONE_ID="))
                {
                    precursorId = Convert.ToInt32(lineParts[1]);
                }
                else if (line.StartsWith("ID="))
                {
                    targetId = Convert.ToInt32(lineParts[1]);
                }
                else if (line.StartsWith("MS_ONE_SCAN="))
                {
                    // As with SCANS=, the one-element list is used only when no PRECURSOR_SCANS=
                    // line has already filled the precursor scans.
                    precursorScans ??= [Convert.ToInt32(lineParts[1])];
                }
                else if (line.StartsWith("PRECURSOR_SCANS="))
                {
                    precursorScans = ParseScanNumbers(precursorScans, lineParts[1]);
                }
                else if (line.StartsWith("PRECURSOR_MZ="))
                {
                    precursorMz = Convert.ToDouble(lineParts[1]);
                }
                else if (line.StartsWith("PRECURSOR_CHARGE="))
                {
                    precursorCharge = Convert.ToInt32(lineParts[1]);
                }
                else if (line.StartsWith("PRECURSOR_MASS="))
                {
                    precursorMass = Convert.ToDouble(lineParts[1]);
                }
                else if (line.StartsWith("PRECURSOR_INTENSITY="))
                {
                    precursorIntensity = Convert.ToDouble(lineParts[1]);
                }
                else if (line.StartsWith("FRACTION_ID="))
                {
                    fractionId = Convert.ToInt32(lineParts[1]);
                }
                else if (line.StartsWith("FILE_NAME="))
                {
                    filename = lineParts[1];
                }
                else if(line.StartsWith("LEVEL="))
                {
                    level = Convert.ToInt32(lineParts[1]);
                }
                else
                {
                    // Any unmatched line is read as three tab-separated columns: m/z, intensity
                    // and charge. For example, "1000.5\t2500\t2" adds (1000.5, 2500, 2). Extra
                    // columns are ignored, and fewer than three throw an IndexOutOfRangeException.
                    fragments ??= [];
                    string[] fragmentParts = line.Split('\t');
                    double fragmentMz = Convert.ToDouble(fragmentParts[0]);
                    double fragmentIntensity = Convert.ToDouble(fragmentParts[1]);
                    int fragmentCharge = Convert.ToInt32(fragmentParts[2]);
                    fragments.Add(new Tuple<double, double, int>(fragmentMz, fragmentIntensity, fragmentCharge));
                }
            }
        }

        return targets;
    }

    /// <summary>
    /// An existing collection is reused by clearing it first; otherwise a new one is created. For
    /// example, "101\t102" yields {101, 102}, and an empty string throws a FormatException.
    /// </summary>
    private static ICollection<int> ParseScanNumbers(ICollection<int>? scans, string scanNumbers)
    {
        if (scans == null)
        {
            scans = [];
        }
        else
        {
            scans.Clear();
        }

        string[] parts = scanNumbers.Split('\t');
        foreach (string part in parts)
        {
            scans.Add(Convert.ToInt32(part));
        }

        return scans;
    }
}
