/*
 * Writes proteoform strings to a FASTA-style file, with one header line and one sequence line per
 * proteoform, replacing any existing file content.
 */
using System.IO;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared;

public class ProformaFastaWriter
{
    public void WriteEntries(List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> expandedProteinEntries, string file, ICoreInformationProvider informationProvider)
    {
        using StreamWriter sw = new StreamWriter(file);
        foreach (var entry in expandedProteinEntries)
        {
            // Numbering restarts at 1 for each protein entry, so two entries with two proteoforms
            // each both write Proforma=1 and Proforma=2.
            var proformaIndex = 1;
            foreach (var proforma in entry.Item2)
            {
                if (entry.Item1.TaxonId.HasValue)
                {
                    sw.WriteLine($">pd|{entry.Item1.AccessionNumber}|{entry.Item1.Description} OX={entry.Item1.TaxonId} Proforma={proformaIndex}");
                }
                else
                {
                    sw.WriteLine($">pd|{entry.Item1.AccessionNumber}|{entry.Item1.Description} Proforma={proformaIndex}");
                }
                // A null ProForma string writes an empty line, so each header is still followed by
                // a line.
                sw.WriteLine(proforma.Proforma ?? "");
                proformaIndex++;
            }
        }
    }
}
