/*
 * Holds the column set for protein-feature rows. SetValues copies ten values from any feature, and
 * subclasses add their owner ids. The range is inclusive, and Index is StartIndex, which lets a
 * feature be ordered by position and then modification id against modification identifiers.
 */
using System.ComponentModel;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Dto;

internal class FeatureDtoBase : IProteinFeature {
    /// <summary>
    /// FeatureId is not copied, so it stays null on rows built this way.
    /// </summary>
    protected void SetValues(IProteinFeature feature) {
        Type = feature.Type;
        StartIndex = feature.StartIndex;
        EndIndex = feature.EndIndex;
        IsoformAccessionFilter = feature.IsoformAccessionFilter;
        ReplacementSequence = feature.ReplacementSequence;
        OriginalType = feature.OriginalType;
        Description = feature.Description;
        ModificationSetId = feature.ModificationSetId;
        ModificationId = feature.ModificationId;
        IsAlwaysPresent = feature.IsAlwaysPresent;
    }

    public ProteinFeatureType Type { get; set; }
    public string? FeatureId { get; set; }
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }
    public string? IsoformAccessionFilter { get; set; }
    public string? ReplacementSequence { get; set; }
    public string? OriginalType { get; set; }
    public string Description { get; set; } = null!;
    /// <summary>
    /// Inclusive at both ends: start 5 and end 9 give a length of 5.
    /// </summary>
    public int Length => EndIndex - StartIndex + 1;
    public int Index => StartIndex;
    public string ModificationSetId { get; set; } = null!;
    public int ModificationId { get; set; }
    public bool IsAlwaysPresent { get; set; }

    /// <summary>
    /// MemberwiseClone keeps the runtime subclass and its extra fields, such as a proteoform id,
    /// and changes only the two indexes.
    /// </summary>
    public IProteinFeature CloneWithDifferentIndexes(int start, int end) {
        var clone = (FeatureDtoBase)MemberwiseClone();
        clone.StartIndex = start;
        clone.EndIndex = end;
        return clone;
    }

    public override string ToString() {
        return $"{Type} {StartIndex}-{EndIndex}";
    }

    /// <summary>
    /// Orders by index, then by modification id. Index 3 against 7 gives -1. Equal index 3 with ids
    /// 10 and 4 gives a positive result. other must not be null.
    /// </summary>
    public int CompareTo(IIndexedModificationIdentifier? other) {
        if (Index < other!.Index)
            return -1;
        if (Index > other.Index)
            return 1;
        return ModificationId.CompareTo(other.ModificationId);
    }

    public int CompareTo(object? obj) {
        // Objects that are not modification identifiers compare as equal (0).
        if (obj is not IIndexedModificationIdentifier other)
            return 0;
        return CompareTo(other);
    }

    /// <summary>
    /// Always reports no modification and sets the out value to null.
    /// </summary>
    public bool TryGetModification(out IModification? modification) {
        modification = null;
        return false;
    }
}
