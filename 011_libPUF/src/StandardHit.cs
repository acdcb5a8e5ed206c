using System;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// Summary description for Hit.
	/// </summary>
	public class StandardHit : PufData, IHit, IComparable
	{
		private int _id;
		private double _match_gene_id;
		private int _protein_form;
		private string _desc;
		private string _basic_seq;
		private bool _signalp;
		private bool _propep;
		private double _theor_mass;
		private double _mass_diff_Da;
		private double _mass_diff_ppm;
		private Score _score;
		private MatchingMassList _mfl;

		//New field required:
		private Sequence _seq;
		private int _length;


		public StandardHit(){}
		public StandardHit(int ID, string description)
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

		[XmlElement("protein_form")]
		public int ProteinForm
		{
			get{return _protein_form;}
			set{_protein_form = value;}
		}

		[XmlElement("description")]
		public string Description
		{
			get{return _desc;}
			set{_desc = value;}
		}

		[XmlElement("basic_seq")]
		public string BasicSeq
		{
			get{return _basic_seq;}
			set{_basic_seq = value;}
		}

		[XmlElement("signalp")]
		public bool SignalP
		{
			get{return _signalp;}
			set{_signalp = value;}
		}

		[XmlElement("propep")]
		public bool Propep
		{
			get{return _propep;}
			set{_propep = value;}
		}

		[XmlElement("matching_sequence", typeof(Sequence))]
		public Sequence MatchingSequence
		{
			get{return _seq;}
			set{_seq = value;}
		}

		[XmlElement("sequence_length")]
		public int SequenceLength
		{
			get{return _length;}
			set{_length = value;}
		}

		/// <summary>
		/// Must use the string version of these to allow XML serialization.
		/// Use this to set and get the theor_mass.
		/// </summary>
		[XmlIgnore]
		public double TheoreticalMass
		{
			get{return _theor_mass;}
			set{_theor_mass = value;}
		}

		[XmlElement("theoretical_mass")]
		public string TheoreticalMassString
		{
			// Saved with two decimals, so a reload rounds: 1234.5678 comes back as 1234.57. Both
			// directions use the current culture.
			get{return TheoreticalMass.ToString("f2");}
			set{TheoreticalMass = Double.Parse(value);}
		}

		/// <summary>
		/// Must use the string version of these to allow XML serialization
		/// Use this to set the the mass_diff_Da
		/// </summary>
		[XmlIgnore]
		public double MassDifferenceDA
		{
			get{return _mass_diff_Da;}
			set{_mass_diff_Da = value;}
		}

		[XmlElement("mass_difference_da")]
		public string MassDifferenceDAString
		{
			// Four decimals here: 0.012345 Da saves as "0.0123".
			get{return MassDifferenceDA.ToString("f4");}
			set{MassDifferenceDA = Double.Parse(value);}
		}

		/// <summary>
		/// Use this to set the mass_diff_ppm
		/// </summary>
		[XmlIgnore]
		public double MassDifferencePPM
		{
			get{return _mass_diff_ppm;}
			set{_mass_diff_ppm = value;}
		}

		[XmlElement("mass_difference_ppm")]
		public string MassDifferencePPMString
		{
			// Two decimals: 3.456 ppm saves as "3.46".
			get{return MassDifferencePPM.ToString("f2");}
			set{MassDifferencePPM = Double.Parse(value);}
		}

		/// <summary>
		/// Get Score object of the hit
		/// </summary>
		[XmlElement("score", typeof(Score))]
		public Score Score
		{
			get{return _score;}
			set{_score = value;}
		}

		[XmlElement("matching_fragment_list")]
		public MatchingMassList MatchingFragmentList
		{
			get{return _mfl;}
			set{_mfl = value;}
		}

		/// <summary>
		/// Looks the score up by name in Score; a null Score throws.
		/// </summary>
		public double getScore(string score_name)
		{
			return Score[score_name];
		}

		/// <summary>
		/// The hit disposes its sequence and fragment list. The Score is only released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_seq != null)
					_seq.Dispose();
				if (_mfl != null)
					_mfl.Dispose();
			}
			_seq = null;
			_mfl = null;
			this._score = null;
			base.Dispose (disposing);
		}

		////////////////////////////////////////////////////////////////
		//https://msdn.microsoft.com/en-us/library/ms173147%28v=vs.80%29.aspx?ppud=4
		// Shows how to overload the == operator for equality
		// comparing and tests for null reference by casting
		// to object class.
		public static bool operator==(StandardHit h1, StandardHit h2)
		{
			if ((object)h1 == null && (object)h2 == null)
				return true;

			if ((object)h1 == null || (object)h2 == null)
				return false;

			// BasicSeq is not compared here, so hits that differ only in BasicSeq are equal.
			// Nested objects are compared with their own == operator.
			return h1._id == h2._id && h1._match_gene_id == h2._match_gene_id
				&& h1._protein_form == h2._protein_form && h1._desc == h2._desc
				&& h1._signalp == h2._signalp && h1._propep == h2._propep
				&& h1._seq == h2._seq && h1._length == h2._length
				&& h1._theor_mass == h2._theor_mass
				&& h1._mass_diff_Da == h2._mass_diff_Da
				&& h1._mass_diff_ppm == h2._mass_diff_ppm && h1._score == h2._score
				&& h1._mfl == h2._mfl
				;
		}
		public static bool operator!=(StandardHit h1, StandardHit h2)
		{
			return !(h1 == h2);
		}

		/// <summary>
		/// Overrides the Equals method to compare by value using
		/// the == operator</summary>
		/// <param name="obj"></param>
		public override bool  Equals(object obj)
		{
			// A null obj is never equal. The runtime types must match exactly, so a subclass
			// instance never equals this one.
			if(obj == null || obj.GetType() != GetType())
				return false;
			
			return this == (StandardHit)obj;
		}

		/// <summary>
		/// Overrided to allow consistency of GetHashCode with the Equals override
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// XOR over the same fields that == compares, so equal hits hash alike. Equal values
			// cancel: ID 3 and ProteinForm 3 together contribute 0.
			int retVal = 0;

			retVal ^= this._id;
			retVal ^= this._match_gene_id.GetHashCode();
			retVal ^= this._protein_form;
			if (this._desc != null)
				retVal ^= this._desc.GetHashCode();
			retVal ^= this._signalp.GetHashCode();
			retVal ^= this._propep.GetHashCode();
			if (this._seq != null)
				retVal ^= this._seq.GetHashCode();
			retVal ^= this._length;
			retVal ^= this._theor_mass.GetHashCode();
			retVal ^= this._mass_diff_Da.GetHashCode();
			retVal ^= this._mass_diff_ppm.GetHashCode();
			if (this._score != null)
				retVal ^= this._score.GetHashCode();
			if (this._mfl != null)
				retVal ^= this._mfl.GetHashCode();

			return retVal;        
		}
  
	        //Implement the CompareTo method which is defined by the 
	        //IComparable interface:
		public int CompareTo(Object obj)
		{
			// A null or a differently typed object gives -1.
			if (obj == null)
				return -1;

			if (obj.GetType() != GetType())
				return -1;

			StandardHit h = (StandardHit)obj;

			// Fields are compared in this fixed order and the first difference decides. Booleans
			// order false before true.
			if (_id != h._id)
				return _id.CompareTo(h._id);
			if (_match_gene_id != h._match_gene_id)
				return _match_gene_id.CompareTo(h._match_gene_id);
			if  (_protein_form != h._protein_form)
				return _protein_form.CompareTo(h._protein_form);
			if (_length != h._length)
				return _length.CompareTo(h._length);
			if (_theor_mass != h._theor_mass)
				return _theor_mass.CompareTo(h._theor_mass);
			if (_mass_diff_Da != h._mass_diff_Da)
				return _mass_diff_Da.CompareTo(h._mass_diff_Da);
			if (_mass_diff_ppm != h._mass_diff_ppm)
				return _mass_diff_ppm.CompareTo(h._mass_diff_ppm);
			if (_desc != h._desc)
				return String.Compare(_desc, h._desc);
			if (_basic_seq != h._basic_seq)
				return String.Compare(_basic_seq, h._basic_seq);
			if (_signalp != h._signalp)
				return _signalp.CompareTo(h._signalp);
			if (_propep != h._propep)
				return _propep.CompareTo(h._propep);
			if (_seq != h._seq)
				return (object)_seq == null ? -1 : ((object)h._seq == null ? 1 : _seq.CompareTo(h._seq));
			if (_score != h._score)
				return (object)_score == null ? -1 : ((object)h._score == null ? 1 : _score.CompareTo(h._score));
			if (_mfl != h._mfl)
				return (object)_mfl == null ? -1 : ((object)h._mfl == null ? 1 : _mfl.CompareTo(h._mfl));

			return 0;
		}

	}
}
