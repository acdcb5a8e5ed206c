/*
 * Represents one sequence tag search hit: its ID as an XML attribute, plus the matching gene ID,
 * the matching sequence, a description, a score and a list of matching tag strings as elements. It
 * gives value equality, a hash and an ordering over all of these fields, and the tags are compared
 * regardless of their order. HitList.updateStats reads Score from these hits to find its best
 * sequence score.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// Summary description for SequenceTagHit.
	/// </summary>
	public class SequenceTagHit : PufData, IHit, IComparable
	{
		private int _id;
		private double _match_gene_id;
		private string _desc;
		private Sequence _seq;
		private double _score;
		private ArrayList _tags;

		public SequenceTagHit(){}
		public SequenceTagHit(int ID, string description)
		{
			this._id = ID;
			this._desc = description;
		}

		[XmlAttribute("id")]
		public int ID
		{
			get{return _id;}
			set{_id = value;}
		}

		[XmlElement("matching_gene_id")]
		public double MatchingGeneID
		{
			get{return _match_gene_id;}
			set{_match_gene_id = value;}
		}

		[XmlElement("matching_sequence", typeof(Sequence))]
		public Sequence MatchingSequence
		{
			get{return _seq;}
			set{_seq = value;}
		}

		[XmlElement("description")]
		public string Description
		{
			get{return _desc;}
			set{_desc = value;}
		}

		[XmlElement("seqtag_score")]
		public double Score
		{
			get{return _score;}
			set{_score = value;}
		}

		/// <summary>
		/// Tags are serialized as matching_tag strings inside a matching_tag_list element.
		/// </summary>
		[XmlArrayItem("matching_tag", typeof(string))]
		[XmlArray("matching_tag_list")]
		public ArrayList MatchingTags
		{
			get{return _tags;}
			set{_tags = value;}
		}

		// Shows how to overload the == operator for equality
		// comparing and tests for null reference by casting
		// to object class.
		public static bool operator==(SequenceTagHit h1, SequenceTagHit h2)
		{
			if ((object)h1 == null && (object)h2 == null)
				return true;

			if ((object)h1 == null || (object)h2 == null)
				return false;

			// Scalar fields, the description and the sequence are compared first, and the tag
			// lists are checked only after all of these match.
			if (h1._id != h2._id || h1._match_gene_id != h2._match_gene_id ||
				h1._desc != h2._desc ||
				h1._seq != h2._seq || 
				h1._score != h2._score)
				return false;

			if (h1._tags.Count != h2._tags.Count)
				return false;
			// These locals refer to the hits' own lists, so an equality check sorts MatchingTags
			// in place on both hits. Sorting lets two lists holding the same tags in different
			// orders compare equal.
			ArrayList h1_cpy = h1._tags;
			ArrayList h2_cpy = h2._tags;
			h1_cpy.Sort();
			h2_cpy.Sort();
			for (int i = 0; i < h1_cpy.Count; ++i)
				if (!h1_cpy[i].Equals(h2_cpy[i]))
					return false;

			return true;
		}
		public static bool operator!=(SequenceTagHit h1, SequenceTagHit h2)
		{
			return !(h1 == h2);
		}

		public override bool  Equals(object obj)
		{
			if(obj == null || obj.GetType() != GetType())
				return false;
			
			return this == (SequenceTagHit)obj;
		}

		public override int GetHashCode()
		{
			int retVal = 0;

			retVal ^= this._id;
			retVal ^= this._match_gene_id.GetHashCode();
			if (this._desc != null)
				retVal ^= this._desc.GetHashCode();
			if (this._seq != null)
				retVal ^= this._seq.GetHashCode();
			retVal ^= this._score.GetHashCode();
			// Tag hashes are XORed, so the result does not depend on tag order, which keeps it in
			// line with the sorted tag comparison.
			if (this._tags != null)
				foreach (string s in this._tags)
					if (s != null)
						retVal ^= s.GetHashCode();
	      
			return retVal;        
		}

		//Implement the CompareTo method which is defined by the 
		//IComparable interface:
		public int CompareTo(Object obj)
		{
			if (obj == null)
				return -1;

			if (obj.GetType() != GetType())
				return -1;

			SequenceTagHit h = (SequenceTagHit)obj;

			// The order of keys is ID, gene ID, description, score, sequence, tag count, and then
			// the sorted tags one by one. Like operator==, this sorts both tag lists in place.
			if (_id != h._id)
				return _id.CompareTo(h._id);
			if (_match_gene_id != h._match_gene_id)
				return _match_gene_id.CompareTo(h._match_gene_id);
			if (_desc != h._desc)
				return _desc.CompareTo(h._desc);
			if (_score != h._score)
				return _score.CompareTo(h._score);
			if (_seq != h._seq)
				return _seq.CompareTo(h._seq);

			if (_tags.Count != h._tags.Count)
				return _tags.Count.CompareTo(h._tags.Count);
			ArrayList h1_cpy = _tags;
			ArrayList h2_cpy = h._tags;
			h1_cpy.Sort();
			h2_cpy.Sort();
			for (int i = 0; i < h1_cpy.Count; ++i)
				if (!h1_cpy[i].Equals(h2_cpy[i]))
					return ((string)h1_cpy[i]).CompareTo(h2_cpy[i]);

			return 0;
		}

	}

}
