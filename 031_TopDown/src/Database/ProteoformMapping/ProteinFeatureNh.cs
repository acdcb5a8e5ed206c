/*
 * Stored form of a protein sequence feature, shared by the isoform, chemical and biological
 * feature records. It presents itself both as a protein feature and as an indexed modification
 * identifier. Features sort by start index and then by modification id.
 */
using System;
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public class ProteinFeatureNh : IProteinFeature, IIndexedModificationIdentifier, IComparable, IComparable<IIndexedModificationIdentifier>, IModificationIdentifier
    {
        #region Public Properties

        public int Id { get; set; }
        public TopDown.Proteomics.ProteinFeatureType Type { get; set; }
        public string FeatureId { get; set; }
        /// <summary>
        /// Index is the start, so a feature covering several residues sorts by where it begins.
        /// </summary>
        public int Index { get { return StartIndex; } }
        /// <summary>
        /// Both ends count as included. For example, start 4 and end 6 give a length of 3, and
        /// start equal to end gives 1.
        /// </summary>
        public int Length { get { return EndIndex - StartIndex + 1; } }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public string ReplacementSequence { get; set; }
        public string OriginalType { get; set; }
        public string Description { get; set; }
        public string ModificationSetId { get; set; }
        public int ModificationId { get; set; }
        public double PriorWeight { get; set; }
        public string IsoformAccessionFilter { get; set; }
        public bool IsAlwaysPresent { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// MemberwiseClone keeps the runtime subtype and copies fields shallowly. The clone
        /// therefore keeps the source's Id and its owner reference, and only the two indexes
        /// change.
        /// </summary>
        public IProteinFeature CloneWithDifferentIndexes(int start, int end)
        {
            var r = (ProteinFeatureNh)MemberwiseClone();
            r.StartIndex = start;
            r.EndIndex = end;
            return r;
        }

        public int CompareTo(IIndexedModificationIdentifier other)
        {
            if (Index < other.Index)
            {
                return -1;
            }
            if (Index > other.Index)
            {
                return 1;
            }
            // Ties at the same index are broken by ModificationId, and the set id is not compared.
            // For example, two features at index 5 with ids 7 and 3 sort with 3 first. The cast
            // throws if other is not also an IModificationIdentifier.
            return ModificationId.CompareTo(((IModificationIdentifier)other).ModificationId);
        }

        /// <summary>
        /// A stored feature holds no information provider, so it resolves to no modification.
        /// </summary>
        public bool TryGetModification(out IModification modification)
        {
            modification = null;
            return false;
        }

        public int CompareTo(object obj)
        {
            IIndexedModificationIdentifier mod = obj as IIndexedModificationIdentifier;

            // Anything that is not an indexed modification identifier, null included, compares as
            // equal to this feature.
            if (mod == null)
            {
                return 0;
            }
            return CompareTo(mod);
        }

        #endregion Public Methods
    }
}
