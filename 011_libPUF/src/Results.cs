/*
 * Holds the hit lists produced by a search, along with a legend and an optional warning, and rolls
 * the per-list statistics up into search-wide bests. UpdateStatistics resets every best with
 * ClearStatistics and asks each HitList to update its own statistics. It then keeps the lowest
 * P-score and expectation and the highest of the other values. The read-only Best properties
 * reflect the lists only after that call. Equality compares the legend, the warning and the hit
 * lists after sorting them.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// The overall results of the search, containing warning messages, legend string and if applicable the list of hit lists.
	/// </summary>
	[System.Xml.Serialization.XmlRoot("results")]
	public class Results : libPUF.PufData
	{
		private System.Collections.ArrayList _hl;
		private string _warning;
		#region fields

		private string _legend="";
		/// <summary>
		/// These start at -1 or negative infinity until the first UpdateStatistics; after that,
		/// ClearStatistics resets them to values any list can beat.
		/// </summary>
		private double _BestPScore=-1;
		private double _BestCScore=-1;
		private double _BestExpectation=-1;
		private double _BestPDE=-1;
		private double _BestLambda=double.NegativeInfinity;
		private int _MatchingForms;
		private int _HighestTotalIons=-1;
		private int _BCIons;
		private int _YZIons;
		private double _BestSeqScore=double.NegativeInfinity;

		#endregion

	    /// <summary>
		/// The Offical Constructor
		/// </summary>
		public Results()
		{
			_hl=new ArrayList();
		}

		/// <summary>
		/// An array of hitlist objects
		/// </summary>
		[XmlElement("hit_list",typeof(libPUF.HitList))]
		public ArrayList HitLists
		{
			get
			{
				return this._hl;
			}
			set
			{
				this._hl=value;
			}
		}

		/// <summary>
		/// The legend string of the search results.
		/// </summary>
		[XmlElement("legend")]
		public string Legend
		{
			get
			{
				return this._legend;
			}
			set
			{
				this._legend=value;
			}
		}

		/// <summary>
		/// Any warning messages that might have been generated as a result of the curretn search.
		/// </summary>
		[XmlElement("warning")]
		public string Warning
		{
			get
			{
				return this._warning;
			}
			set
			{
				this._warning=value;
			}
		}
		/// <summary>
		/// Follows the XmlSerializer ShouldSerialize naming convention, so the warning element is
		/// left out when the warning is null or empty.
		/// </summary>
		public bool ShouldSerializeWarning()
		{
			return !string.IsNullOrEmpty(_warning);
		}
		/// <summary>
		/// Accessor to figure out if the Results contain any search results or HitList(s).
		/// </summary>
		public bool hasResults
		{
			get
			{
				if(this._hl==null) return false;
				return (this._hl.Count>0);
			}
		}
		public bool PendingSearch
		{
			get
			{
				if(this._hl==null) return true;
				// A null warning also differs from String.Empty and returns false; the list count
				// decides only when the warning is exactly the empty string.
				if(this._warning!=String.Empty)
				{
					return false;
				}
				return (this._hl.Count>0);
			}
		}
		public void UpdateStatistics()
		{
			ClearStatistics();
			if(this._hl!=null)
			{
				try
				{
					_MatchingForms=0;
					foreach(libPUF.HitList hl in this._hl)
					{
                        hl.UpdateStatistics();
						_MatchingForms+=hl.MatchingForms;
					    // Lower P-score and expectation count as better, so they start at positive
					    // infinity and keep the minimum. The other values start at negative
					    // infinity and keep the maximum. Example: lists with P-scores 0.3 and 0.01
					    // leave 0.01.
					    if(hl.BestPScore<this._BestPScore) _BestPScore=hl.BestPScore;
						if(hl.BestCScore>this._BestCScore) _BestCScore=hl.BestCScore;
						if(hl.BestExpectation<this._BestExpectation) _BestExpectation=hl.BestExpectation;
						if(hl.BestPDE>this._BestPDE) _BestPDE=hl.BestPDE;
						if(hl.BestLambda>this._BestLambda) _BestLambda=hl.BestLambda;
						// The BC and YZ ion counts come from the list with the most total ions; on
						// a tie, the earlier list wins.
						if(hl.HighestTotalIons>this._HighestTotalIons)
						{
							this._HighestTotalIons=hl.HighestTotalIons;
							this._BCIons=hl.BCIons;
							this._YZIons=hl.YZIons;
						}
						if(hl.BestSeqScore>this._BestSeqScore) _BestSeqScore=hl.BestSeqScore;
					}
				}
				catch(Exception e)
				{
					// Any exception from a list stops the loop and is shown in a Windows Forms
					// message box; the statistics gathered up to that point remain.
					System.Windows.Forms.MessageBox.Show("Exception encountered in Results::UpdateStatistics():" + e.Message);
				}
			}
		}

		public void ClearStatistics()
		{
			_BestPScore=Double.PositiveInfinity;
			_BestExpectation=Double.PositiveInfinity;
			_BestPDE=Double.NegativeInfinity;
			_BestLambda=Double.NegativeInfinity;
			_BestCScore=Double.NegativeInfinity;
			_BestSeqScore=Double.NegativeInfinity;
			_MatchingForms=0;
			_HighestTotalIons=0;
			_BCIons=0;
			_YZIons=0;
		}
		public double BestExpectation
		{
			get{return this._BestExpectation;}
		}
		public double BestPDE
		{
			get{return this._BestPDE;}
		}
		public double BestPScore
		{
			get{return this._BestPScore;}
		}
		public double BestCScore
		{
			get{return this._BestCScore;}
		}
		public int MatchingForms
		{
			get{return this._MatchingForms;}
		}
		public int HighestTotalIons
		{
			get{return this._HighestTotalIons;}
		}
		public int BCIons
		{
			get{return this._BCIons;}
		}
		public int YZIons
		{
			get{return this._YZIons;}
		}
		public double BestLambda
		{
			get{return this._BestLambda;}
		}
		public double BestSeqScore
		{
			get{return this._BestSeqScore;}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && _hl!=null)
			{
				foreach(libPUF.HitList o in _hl)
				{
					o.Dispose();
				}
				_hl.Clear();
			}
			_hl=null;
			base.Dispose(disposing);
		}

		public static bool operator ==(libPUF.Results r1,libPUF.Results r2)
		{
			if((object) r1 == null && (object) r2 == null) return true;
			else if((object) r1 == null || (object) r2 == null) return false;
			else if(r1._legend!=r2._legend || r1._warning!=r2._warning) return false;
			if(r1._hl.Count!=r2._hl.Count)
				return false;
			else
			{
				// Both lists are sorted in place, which changes the order callers see and needs
				// HitList to be comparable. The lists are then compared pair by pair with
				// HitList's ==.
				r1._hl.Sort();
				r2._hl.Sort();
				for(int i=0;i<r1._hl.Count;i++)
				{
					if((libPUF.HitList)r1._hl[i]!=(libPUF.HitList)r2._hl[i]) return false;
				}
			}
			return true;
		}

		public static bool operator !=(libPUF.Results r1,libPUF.Results r2)
		{
			return !(r1==r2);
		}

		public override bool Equals(object obj)
		{
			if(obj==null || obj.GetType()!=this.GetType()) return false;
			return this==(libPUF.Results) obj;
		}

		public override int GetHashCode()
		{
			// XOR of the legend, the warning and each hit list's hash, so list order does not
			// change the result.
			int hc=0;
			if(_legend!=null) hc^=_legend.GetHashCode();
			if(_warning!=null) hc^=_warning.GetHashCode();
			if(_hl!=null)
			{
				foreach(libPUF.HitList h in _hl)
				{
					if(h!=(libPUF.HitList) null) hc^=h.GetHashCode();
				}
			}
			return hc;
		}
	}
}
