/*
 * Holds the parameters of a single-protein search: intact and fragment mass types, a fragment
 * tolerance, fixed modifications, the DeltaM flag and the protein sequence. The copy constructor
 * and Clone build new Tolerance, FixedModificationList and Sequence objects through their copy
 * constructors. createSingleProteinSearchParameters reuses that copy to derive parameters for a
 * hit's matching sequence. Equality and hashing cover all six fields, and Dispose releases the
 * owned list and sequence.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace libPUF
{
    public class SingleProteinSearchParameters : PufData, ISpAbsoluteMass, ISpFragment, ISearchParameters, ICloneable
    {
        private MassType _intact_mt;
        private Tolerance _frag_tol;
        private MassType _frag_mt;
        private FixedModificationList _fml;
        private bool _delta_m;
        private Sequence _seq;
        
        /// <summary>
        /// Only the modification list and the sequence are disposed; the tolerance reference is
        /// just dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_fml != null)
                    _fml.Dispose();
                if (_seq != null)
                    _seq.Dispose();
            }
            // These fields are cleared whether or not disposing is true.
            _frag_tol = null; _fml = null; _seq = null;
            
            base.Dispose(disposing);
        }

        public SingleProteinSearchParameters()
        {}

        /// <summary>
        /// A null source throws. The enum and bool fields are copied by value, and the three object
        /// fields are rebuilt from the source's.
        /// </summary>
        public SingleProteinSearchParameters(SingleProteinSearchParameters sp)
        {
            this.IntactMassType = sp.IntactMassType;
            this.FragmentTolerance = new Tolerance(sp.FragmentTolerance);
            this.FragmentMassType = sp.FragmentMassType;
            this.FixedModificationList = new FixedModificationList(sp.FixedModificationList);
            this.DeltaM = sp.DeltaM;
            this.Sequence = new Sequence(sp.Sequence);
        }

        /// <summary>
        /// Copies every field from this object, then replaces the copied sequence with one built
        /// from the hit's MatchingSequence.
        /// </summary>
        public SingleProteinSearchParameters createSingleProteinSearchParameters(IHit hit)
        {
            return new SingleProteinSearchParameters(this)
            {
                Sequence = new Sequence(hit.MatchingSequence)
            };
        }

        [XmlElement("intact_mass_type")]
        public MassType IntactMassType
        {
            get
            {
                return _intact_mt;
            }
            set
            {
                _intact_mt = value;
            }
        }

        [XmlElement("fragment_tolerance", typeof(Tolerance))]
        public Tolerance FragmentTolerance
        {
            get
            {
                return _frag_tol;
            }
            set
            {
                _frag_tol = value;
            }
        }

        [XmlElement("fragment_mass_type")]
        public MassType FragmentMassType
        {
            get
            {
                return _frag_mt;
            }
            set
            {
                _frag_mt = value;
            }
        }

        [XmlElement("fixed_modification_list", typeof(FixedModificationList))]
        public FixedModificationList FixedModificationList
        {
            get
            {
                return _fml;
            }
            set
            {
                _fml = value;
            }
        }

        [XmlElement("delta_m")]
        public bool DeltaM
        {
            get
            {
                return _delta_m;
            }
            set
            {
                _delta_m = value;
            }
        }

        [XmlElement("sequence", typeof(Sequence))]
        public Sequence Sequence
        {
            get
            {
                return _seq;
            }
            set
            {
                _seq = value;
            }
        }

#region Operator Overload
		
		public static bool operator==(SingleProteinSearchParameters a, SingleProteinSearchParameters b)
		{
			// Equal if they are both null, or both refer to the same object,
			// or if they have the same value
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null))
				return true;

			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return false;

			// Mass types and DeltaM compare by value; the tolerance, the modification list and the
			// sequence compare through their own types' == operators.
			return a._intact_mt == b._intact_mt &&
                   a._frag_tol == b._frag_tol &&
                   a._frag_mt == b._frag_mt &&
                   a._fml == b._fml &&
                   a._delta_m == b._delta_m &&
                   a._seq == b._seq;
		}

		public static bool operator!=(SingleProteinSearchParameters a, SingleProteinSearchParameters b)
		{
			return !(a == b);
		}

        public override bool Equals(object obj)
        {
            // The exact runtime type is required before the field comparison.
            if (obj == null || obj.GetType() != this.GetType())
                return false;

            return (this == ((SingleProteinSearchParameters) obj));
        }

        public override int GetHashCode()
        {
            // Each field's hash is XORed in, skipping null object fields; when IntactMassType
            // equals FragmentMassType their two hashes cancel, since h ^ h is 0.
            int hash = 0;

            hash ^= _intact_mt.GetHashCode();
            if (_frag_tol != null)
                hash ^= _frag_tol.GetHashCode();
            hash ^= _frag_mt.GetHashCode();
            if (_fml != null)
                hash ^= _fml.GetHashCode();
            hash ^= _delta_m.GetHashCode();
            if (_seq != null)
                hash ^= _seq.GetHashCode();

            return hash;
        }
#endregion

        /// <summary>
        /// Builds the same deep copy as the copy constructor, returned as object for ICloneable.
        /// </summary>
        public object Clone()
        {
            return new SingleProteinSearchParameters()
            {
                IntactMassType = this.IntactMassType,
                FragmentTolerance = new Tolerance(this.FragmentTolerance),
                FragmentMassType = this.FragmentMassType,
                FixedModificationList = new FixedModificationList(this.FixedModificationList),
                DeltaM = this.DeltaM,
                Sequence = new Sequence(this.Sequence)
            };
        }
    }
}
