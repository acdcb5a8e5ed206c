/*
 * Declares a typed sequence feature spanning start and end indexes that carries a modification
 * identifier through its base interface. It also holds an optional replacement sequence and a
 * description, and it is comparable so features can be sorted.
 */
using System;
using TopDown.Biochemistry;
using TopDownProteomics.Proteomics;

namespace TopDown.Proteomics
{
    public interface IProteinFeature : IIndexedModificationIdentifier, IComparable
    {
        /// <summary>
        /// The copy keeps the feature but takes the start and end indexes the caller passes.
        /// </summary>
        IProteinFeature CloneWithDifferentIndexes(int start, int end);
        ProteinFeatureType Type { get; }
        string FeatureId { get; }
        int StartIndex { get; }
        int EndIndex { get; }
        string IsoformAccessionFilter { get; }
        string ReplacementSequence { get; }
        string OriginalType { get; }
        string Description { get; }
        int Length { get; }
        /// <summary>
        /// IsAlwaysPresent is the only settable member of this interface.
        /// </summary>
        bool IsAlwaysPresent { get; set; }
    }

}
