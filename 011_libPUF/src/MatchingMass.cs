using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// The mass matched during the comparison between single hypothesis sequence fragment ions and mass spec data.<remarks>Contains as sublists all the matches that were found for the theoretical mass.</remarks>
	/// </summary>
	[System.Xml.Serialization.XmlRoot("matching_fragment")]
	public class MatchingMass : libPUF.PufData, System.IComparable
	{
		private string _name;
		private double _theor_mass;
		private System.Collections.ArrayList _matches;

		/// <summary>
		/// Empty constructor that intializes the internal list of matches.
		/// </summary>
		public MatchingMass()
		{
			_matches=new ArrayList();
		}

		/// <summary>
		/// Initializes the frament name and theoretical mass.
		/// </summary>
		/// <param name="name">The fragment ion name.</param>
		/// <param name="theorectical_mass">The theoretical mass of the fragment ion.</param>
		public MatchingMass(string name,double theorectical_mass):this()
		{
			this._name=name;
			this._theor_mass=theorectical_mass;
		}

		/// <summary>
		/// The fragment ion name.
		/// </summary>
		[XmlElement("name")]
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name=value;
			}
		}

		/// <summary>
		/// The theoretical mass of the fragment ion.
		/// </summary>
		[XmlElement("theoretical_mass")]
		public double TheoreticalMass
		{
			get
			{
				return this._theor_mass;
			}
			set
			{
				this._theor_mass=value;
			}
		}

		/// <summary>
		/// A list of instrument peaks that were within the mass tolerance of this fragment ions theoretical mass.
		/// </summary>
		[XmlElement("match",typeof(libPUF.Match))]
		public ArrayList Matches
		{
			get
			{
				return this._matches;
			}
			set
			{
				this._matches=value;
			}
		}

		/// <summary>
		/// Every entry of Matches must be a Match, or the cast throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && _matches!=null)
			{
				foreach(object o in _matches)
				{
					((libPUF.Match)o).Dispose();
				}
				_matches.Clear();
			}
			_matches=null;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Are they the same?
		/// </summary>
		public static bool operator ==(libPUF.MatchingMass a,libPUF.MatchingMass b)
		{
			if((object) a == null && (object) b == null) return true;
			if((object) a == null || (object) b == null) return false;
			if(a._name!=b._name || a._theor_mass!=b._theor_mass) return false;
			if(a._matches.Count!=b._matches.Count)
				return false;
			else
			{
				a._matches.Sort();
				b._matches.Sort();
				for(int i=0;i<a._matches.Count;i++)
				{
					if(!a._matches[i].Equals(b._matches[i])) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Are they different?
		/// </summary>
		public static bool operator !=(libPUF.MatchingMass a,libPUF.MatchingMass b)
		{
			return !(a==b);
		}

		public override bool Equals(object obj)
		{
			if(obj==null || obj.GetType()!=this.GetType()) return false;
			return this==(libPUF.MatchingMass) obj;
		}

		public override int GetHashCode()
		{
			int hc=0;
			if(_name!=null) hc^=this._name.GetHashCode();
			hc^=this._theor_mass.GetHashCode();
			if(_matches!=null)
			{
				foreach(libPUF.Match m in _matches)
				{
					if(m!=(libPUF.Match) null) hc^=m.GetHashCode();
				}
			}
			return hc;
		}

		/// <summary>
		/// Orders by name, then theoretical mass, then match count, then the sorted matches. Both
		/// lists are sorted in place.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj==null) return -1;
			if(obj.GetType()!=this.GetType()) return -1;
			libPUF.MatchingMass o=(libPUF.MatchingMass) obj;
			if(_name!=o._name) return this._name.CompareTo(o._name);
			if(this._theor_mass!=o._theor_mass) return this._theor_mass.CompareTo(o._theor_mass);

			ArrayList a1=this._matches;
			ArrayList a2=o._matches;
			if(a1.Count!=a2.Count) return a1.Count.CompareTo(a2.Count);
			else
			{
				a1.Sort();
				a2.Sort();
				for(int i=0;i<a1.Count;i++)
				{
					int c=((libPUF.Match) a1[i]).CompareTo(a2[i]);
					if(c!=0) return c;
				}
			}
			return 0;
		}
	}
}
