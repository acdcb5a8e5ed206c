using System;
using TopDown.Interfaces;
using TopDown.Proteomics;

namespace TopDown.Database
{
    /// <summary>
    /// Shows the modification set and id, then the modified residue index, so entries can be told
    /// apart while debugging.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ModificationSetId}:{ModificationId}, {Index}")]
    public class IsoformModification : IModification, IComparable<IsoformModification>
    {
        private int _index;

        /// <summary>
        /// Allows Entity Framework to create an instance of the class
        /// </summary>
        protected IsoformModification()
        {
            // Instances built through this constructor start with a prior weight of 0.9 unless a
            // later constructor or setter replaces it.
            PriorWeight = 0.9;
        }
        internal IsoformModification(ProteinIsoform isoform, int index,
                                     string modificationSetId, int modificationId) : this()
        {
            Isoform = isoform;
            Index = index;
            ModificationSetId = modificationSetId;
            ModificationId = modificationId;
        }

        /// <summary>
        /// Chains to the four-argument constructor first, so the given prior weight overwrites the
        /// default of 0.9 set there.
        /// </summary>
        internal IsoformModification(ProteinIsoform isoform, int index, string modificationSetId,
                                     int modificationId, double priorWeight) : this(isoform,
                                                                                    index,
                                                                                    modificationSetId,
                                                                                    modificationId)
        {
            PriorWeight = priorWeight;
        }
        /// <summary>
        /// The primary key for the IsoformModification
        /// </summary>

        public int Id { get; set; }
        /// <summary>
        /// The isoform that references the antecedent sequence in whose context the modification occurs
        /// </summary>
        public ProteinIsoform Isoform { get; set; }

        /// <summary>
        /// The index of the residue modified by the location
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Probability of observing this isoform modification
        /// </summary>
        public double PriorWeight { get; set; }

        /// <summary>
        /// Compares the <see cref="IsoformModification" /> to another <see cref="IsoformModification" />
        /// </summary>
        /// <param name="other">the <see cref="IsoformModification" />to compare to this one</param>
        /// <returns>
        /// 1 = this > other.
        /// -1 = this &lt; other.
        /// 0 = this == other.
        /// </returns>
        public int CompareTo(IsoformModification other)
        {
            // Ordering uses only the residue index, so two modifications on the same residue
            // compare as 0 even when their sets or ids differ.
            if (_index > other._index) return 1;
            if (_index < other._index) return -1;

            // in the event of equality
            return 0;
        }

        /// <summary>
        /// The namespace of a modification (i.e. GlyGly, O-Linked, Unimod)
        /// </summary>
        public string ModificationSetId { get; set; }

        /// <summary>
        /// The identifier for the modification within the modificationset
        /// </summary>
        public int ModificationId { get; set; }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality uses only the isoform and the index, not the modification set or id, so two
            // different modifications on one residue count as equal.
            if (obj is IsoformModification)
            {
                IsoformModification im = obj as IsoformModification;
                // Throws when this instance has no isoform, as can happen after the protected
                // constructor.
                if (Isoform.Equals(im.Isoform))
                    return Index == im.Index;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal instances hash alike.
            // Throws when the isoform is null.
            return Isoform.GetHashCode() ^ Index.GetHashCode();
        }
    }
}
