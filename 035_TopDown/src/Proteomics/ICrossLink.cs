/*
 * Declares a cross-link between two isoforms, given by id and index, and ties it to a modification
 * through a modification set id and a modification id.
 */
using TopDown.Biochemistry;

namespace TopDown.Proteomics
{
    public interface ICrossLink
    {
        int FirstIsoformId { get; }
        int SecondIsoformId { get; }
        /// <summary>
        /// FirstIsoformIndex is the only settable member; the second index and every other member
        /// are read-only.
        /// </summary>
        int FirstIsoformIndex { get; set; }
        int SecondIsoformIndex { get; }
        string ModificationSetId { get; }
        int ModificationId { get; }
    }
}
