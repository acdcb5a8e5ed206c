/*
 * Stores a protein feature as flat settable properties so the SQLite-based derived table classes
 * can persist it. SetValues copies an IProteinFeature in and casts it to IModificationIdentifier
 * for the modification ids, so the passed object must implement both interfaces. Cloning, ordering
 * by index then modification id, and turning replacement-mass features into a custom mass
 * modification all work from these copied values.
 */
using System.Globalization;
using SQLite;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared;

class FeatureDtoBase: IProteinFeature
{ 
    protected void SetValues(IProteinFeature feature)
    {
        Type = feature.Type;
        StartIndex = feature.StartIndex;
        EndIndex = feature.EndIndex;
        IsoformAccessionFilter = feature.IsoformAccessionFilter;
        ReplacementSequence = feature.ReplacementSequence;
        OriginalType = feature.OriginalType;
        Description = feature.Description;
        // Throws an invalid cast exception when the feature does not also implement
        // IModificationIdentifier.
        ModificationSetId = ((IModificationIdentifier)feature).ModificationSetId;
        ModificationId = ((IModificationIdentifier)feature).ModificationId;
        IsAlwaysPresent = feature.IsAlwaysPresent;
    }

    public ProteinFeatureType Type { get; set; }
    public string FeatureId { get; set; }
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }
    public string IsoformAccessionFilter { get; set; }
    public string ReplacementSequence { get; set; }
    public string OriginalType { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// The range is inclusive, so a start of 3 and an end of 5 give a length of 3.
    /// </summary>
    public int Length => EndIndex - StartIndex + 1;
    public int Index => StartIndex;
    public string ModificationSetId { get; set; }
    public int ModificationId { get; set; }
    public bool IsAlwaysPresent { get; set; }

    public IProteinFeature CloneWithDifferentIndexes(int start, int end)
    {
        // MemberwiseClone copies every property, so only the two indexes differ from this
        // instance.
        FeatureDtoBase clone = (FeatureDtoBase)MemberwiseClone();
        clone.StartIndex = start;
        clone.EndIndex = end;

        return clone;
    }

    public override string ToString()
    {
        return $"{Type} {StartIndex}-{EndIndex}";
    }

    public int CompareTo(IIndexedModificationIdentifier other)
    {
        if (Index < other.Index)
        {
            return -1;
        }
        else if (Index > other.Index)
        {
            return 1;
        }
        // Features at the same index are ordered by their modification ids.
        return ModificationId.CompareTo(((IModificationIdentifier)other).ModificationId);
    }

    public int CompareTo(object obj)
    {
        switch (obj)
        {
            case IIndexedModificationIdentifier mod:
                return CompareTo(mod);
            default:
                // Objects that are not indexed modification identifiers compare as equal.
                return 0;
        }
    }

    public bool TryGetModification(out IModification modification)
    {
        // Only replacement-mass features carry a modification; every other type yields false with
        // a null result.
        if (Type == ProteinFeatureType.ReplacementMass)
        {
            // The mass text is read with the invariant culture; text that is not a number gives false.
            if (!double.TryParse(ReplacementSequence, NumberStyles.Float, CultureInfo.InvariantCulture, out double mass))
            {
                modification = null;
                return false;
            }

            modification = new CustomMassModification(mass);
            return true;
        }
        modification = null;
        return false;
    }
}
