/*
 * Writes targets to an msalign text file as one BEGIN IONS ... END IONS block per target, in
 * collection order. Each block starts with a blank line, then key=value lines for ids, scans,
 * activation and precursor, then one tab-separated line per fragment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TopDown.SpectralProcessing;
using TopDownProteomics.Chemistry;

namespace TopDown.IO.Msalign;

public class MsalignWriter
{
    public static async Task Write(string outputPath, ICollection<MsalignTarget> targets)
    {
            
        using (var writer = new StreamWriter(outputPath))
        {
            foreach (var target in targets)
            {
                // The check runs for each target during writing, so the blocks for earlier targets
                // are already in the writer when this throws.
                if (target.Precursors.Count > 1)
                {
                    throw new TopDownException("Msalign targets can only contain 1 precursor.");
                }
                // Only the first charge state's charge is written for the precursor.
                var precursorChargeState = target.Precursor.ChargeStates.First();

                await writer.WriteLineAsync();
                await writer.WriteLineAsync("BEGIN IONS");
                await writer.WriteLineAsync($"ID={target.Id}");
                await writer.WriteLineAsync($"FRACTION_ID={target.FractionId}");
                await writer.WriteLineAsync($"FILE_NAME=" + target.Filename);
                // A null retention time or level is written as an empty value after '='.
                await writer.WriteLineAsync($"RETENTION_TIME={target.RetentionTime}");
                // SCANS takes the first scan number, and First throws on an empty collection. The
                // full scan lists are joined with tabs.
                await writer.WriteLineAsync($"SCANS={target.ScanNumbers.First()}");
                await writer.WriteLineAsync($"FRAGMENT_SCANS=" + string.Join("\t", target.ScanNumbers));
                await writer.WriteLineAsync($"LEVEL={target.Level}");
                await writer.WriteLineAsync("ACTIVATION=" + target.FragmentationMethodId);
                await writer.WriteLineAsync($"MS_ONE_ID={ target.PrecursorId}");
                await writer.WriteLineAsync($"MS_ONE_SCAN={target.PrecursorScanNumbers.First()}");
                await writer.WriteLineAsync($"PRECURSOR_SCANS=" + string.Join("\t", target.PrecursorScanNumbers));
                await writer.WriteLineAsync($"PRECURSOR_MZ={target.Mz}");
                await writer.WriteLineAsync($"PRECURSOR_CHARGE={precursorChargeState.Charge}");
                await writer.WriteLineAsync($"PRECURSOR_MASS={target.Precursor.Mass}");
                await writer.WriteLineAsync($"PRECURSOR_INTENSITY={target.Precursor.Intensity}");
                foreach (var fragment in target.Fragments)
                {
                    // The columns are mass, summed intensity and the first charge state's charge.
                    await writer.WriteLineAsync($"{fragment.Mass}\t{fragment.SumIntensity}\t{fragment.ChargeStates.First().Charge}");
                }
                await writer.WriteLineAsync("END IONS");
            }

        }
    }
}
