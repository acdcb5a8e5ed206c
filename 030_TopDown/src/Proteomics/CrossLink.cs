/*
 * A settable record of one cross-link: a modification, named by set id and modification id,
 * joining a residue index on one isoform to a residue index on another.
 */
namespace TopDown.Proteomics
{
    public class CrossLink : ICrossLink
    {
        /// <summary>
        /// The arguments come in a different order from the properties: the modification first,
        /// then each isoform's id followed by its index.
        /// </summary>
        public CrossLink(string modificationSetId, int modificationId, int firstIsoformId, int firstIsoformIndex, int secondIsoformId, int secondIsoformIndex)
        {
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
            FirstIsoformId = firstIsoformId;
            FirstIsoformIndex = firstIsoformIndex;
            SecondIsoformId = secondIsoformId;
            SecondIsoformIndex = secondIsoformIndex;
        }

        public int FirstIsoformId { get; set; }
        public int SecondIsoformId { get; set; }
        public int FirstIsoformIndex { get; set; }
        public int SecondIsoformIndex { get; set; }
        public string ModificationSetId { get; set; }
        public int ModificationId { get; set; }
    }
}
