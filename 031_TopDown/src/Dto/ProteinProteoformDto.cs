/*
 * Turns a proteoform into a row of the SQLite "Proteoform" table, holding its isoform id, both
 * masses, a modification flag and a bracketed sequence string. The first Wrap computes the mass
 * and builds that string from the sequence and modification objects. The second copies values the
 * ProForma proteoform already carries.
 */
using SQLite;
using System.Text;
using TopDownProteomics.Chemistry;
using TopDown.Interfaces;
using TopDown.Proteomics;
using TopDown.Tools;

namespace TopDown.Dto
{
    [Table("Proteoform")]
    internal class ProteinProteoformDto
    {
        public static ProteinProteoformDto Wrap(IChemicalProteoform proteoform, int isoformId, ICoreInformationProvider informationProvider)
        {
            var mass = proteoform.GetProteoformMass(informationProvider);
            var sequence = CreateProForma(proteoform);

            return new ProteinProteoformDto
            {
                IsoformId = isoformId,
                AverageMass = mass.GetMass(MassType.Average),
                MonoisotopicMass = mass.GetMass(MassType.Monoisotopic),
                IsModified = proteoform.NTerminalModification is not null || proteoform.CTerminalModification is not null || proteoform.Modifications?.Count > 0,
                Sequence = sequence
            };
        }

        public static ProteinProteoformDto Wrap(IProformaChemicalProteoform proteoform, int isoformId)
        {
            return new ProteinProteoformDto
            {
                IsoformId = isoformId,
                AverageMass = proteoform.AverageMass,
                MonoisotopicMass = proteoform.MonoisotopicMass,
                IsModified = proteoform.HasModifications,
                Sequence = proteoform.Proforma,
            };
        }


        private static string CreateProForma(IChemicalProteoform proteoform)
        {
            var builder = new StringBuilder();

            if (proteoform.NTerminalModification is not null)
            {
                // D5 pads the id to five digits, so id 42 gives "[MOD:00042]-".
                builder.Append($"[MOD:{proteoform.NTerminalModification.ModificationId:D5}]-");
            }

            // The modifications are walked once, in step with the residues, so each is written
            // only if its Index is higher than the one before it. A later entry with an equal or
            // lower index is never matched, and neither are any after it.
            var modificationsEnumerator = proteoform.Modifications?.GetEnumerator();
            var modificationExists = modificationsEnumerator?.MoveNext() ?? false;

            for (int i = 0; i < proteoform.Sequence.Length; i++)
            {
                builder.Append(proteoform.Sequence[i]);

                if (modificationExists && modificationsEnumerator is not null)
                {
                    // Example: sequence "PEP" with one modification at index 1 and id 7 gives
                    // "PE[MOD:00007]P".
                    if (modificationsEnumerator.Current?.Index == i)
                    {
                        builder.Append($"[MOD:{modificationsEnumerator.Current.ModificationId:D5}]");
                        modificationExists = modificationsEnumerator.MoveNext();
                    }
                }
            }

            if (proteoform.CTerminalModification is not null)
            {
                builder.Append($"-[MOD:{proteoform.CTerminalModification.ModificationId:D5}]");
            }

            return builder.ToString();
        }


        /// <summary>
        /// Starts at zero on a new object; SQLite assigns it on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int IsoformId { get; set; }

        public string Sequence { get; set; }

        [Indexed]
        public double MonoisotopicMass { get; set; }

        [Indexed]
        public double AverageMass { get; set; }

        [Indexed]
        public bool IsModified { get; set; }
    }
}
