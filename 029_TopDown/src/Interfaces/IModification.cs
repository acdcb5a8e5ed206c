/*
 * Identifies a modification by a set id string plus an integer id within that set.
 */
namespace TopDown.Interfaces
{
    public interface IModification
    {
        string ModificationSetId { get; }
        int ModificationId { get; }
    }
}
