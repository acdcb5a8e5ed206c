/*
 * Writes each protein's proteoforms to a FASTA-style text file, overwriting any existing file,
 * with one header line and one Proforma line per proteoform.
 */
using System.Collections.Generic;
using TopDown.Proteomics;
using TopDown;
using System.IO;
using System;

namespace ProSightAnnotator.Core
{
    public class ProformaFastaWriter
    {
        public void WriteEntries(List<Tuple<IProteinEntry, List<IProformaChemicalProteoform>>> expandedProteinEntries, string file, ICoreInformationProvider informationProvider)
        {
            using (StreamWriter writer = new StreamWriter(file))
            {
                foreach (var entry in expandedProteinEntries)
                {
                    // Numbering restarts per protein, so three proteoforms get headers ending
                    // Proforma=1, 2 and 3.
                    int n = 1;
                    foreach (var proteoform in entry.Item2)
                    {
                        // The OX= taxon field is added only when a taxon id exists.
                        if (entry.Item1.TaxonId != null)
                        {
                            writer.WriteLine($">pd|{entry.Item1.AccessionNumber}|{entry.Item1.Description} OX={entry.Item1.TaxonId} Proforma={n}");
                        }
                        else
                        {
                            writer.WriteLine($">pd|{entry.Item1.AccessionNumber}|{entry.Item1.Description} Proforma={n}");
                        }
                        // A null Proforma still writes an empty line, keeping headers and
                        // sequences paired.
                        writer.WriteLine(proteoform.Proforma ?? "");
                        n++;
                    }
                }
            }
        }

    }
}
