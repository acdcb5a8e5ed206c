/*
 * Holds one instrument peak matched to a theoretical mass: the peak id, the mass error in daltons
 * and in ppm, and a flag. It writes and reads its own XML, storing the flag as an empty delta_m
 * element that is present only when the flag is true. It also defines value equality, a matching
 * hash code and an ordering over all four fields, so lists of matches can be sorted and compared
 * element by element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// An instrument peak matched to a theoretical fragment mass.
	/// </summary>
	public class Match : libPUF.PufData, System.Xml.Serialization.IXmlSerializable, System.IComparable
	{
		private int _id;
		private double _mass_diff_Da;
		private double _mass_diff_ppm;
		private bool _delta_m;

		public Match()
		{
		}

		public Match(int id,double mass_diff_Da,double mass_diff_ppm)
		{
			this._id=id;
			this._mass_diff_Da=mass_diff_Da;
			this._mass_diff_ppm=mass_diff_ppm;
		}

		/// <summary>
		/// Matching Peak to the Single Hypothesis Spectrum Id.
		/// </summary>
		[XmlAttribute("id")]
		public int ID
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id=value;
			}
		}

		/// <summary>
		/// The difference between the two matching masses in Daltons.
		/// </summary>
		[XmlElement("mass_difference_da")]
		public double MassDifferenceDA
		{
			get
			{
				return this._mass_diff_Da;
			}
			set
			{
				this._mass_diff_Da=value;
			}
		}

		/// <summary>
		/// The difference between the two matching masses in ppm.
		/// </summary>
		[XmlElement("mass_difference_ppm")]
		public double MassDifferencePPM
		{
			get
			{
				return this._mass_diff_ppm;
			}
			set
			{
				this._mass_diff_ppm=value;
			}
		}
		public bool DeltaM
		{
			get
			{
				return _delta_m;
			}
			set
			{
				_delta_m=value;
			}
		}


		#region IXmlSerializable Members

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteAttributeString("id",this.ID.ToString());
			writer.WriteStartElement("mass_difference_da");
			writer.WriteString(this.MassDifferenceDA.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("mass_difference_ppm");
			writer.WriteString(this.MassDifferencePPM.ToString());
			writer.WriteEndElement();
			// Only a true flag produces output; ReadXml treats the element's mere presence as
			// true, so a missing element leaves DeltaM false.
			if(this.DeltaM)
			{
				writer.WriteStartElement("delta_m");
				writer.WriteEndElement();
			}

		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			// An empty match element has no children, so the reader is only advanced past it and
			// every field, including the id, stays unchanged.
			if(reader.IsEmptyElement)
			{
				reader.Read();
			}
			else
			{
				this._id=Convert.ToInt32(reader.GetAttribute("id"));
				reader.ReadStartElement("match");
				// Children are consumed until the reader sits on the closing match tag. ReadString
				// leaves the reader on each child's end tag, and the Read at the bottom steps past
				// it. Unknown elements are passed over one node at a time.
				while(reader.Name!="match")
				{
					while(reader.NodeType==XmlNodeType.Whitespace) reader.Read();
					if(reader.Name=="mass_difference_da")
					{
						this.MassDifferenceDA=Convert.ToDouble(reader.ReadString());
					}
					else if(reader.Name=="mass_difference_ppm")
					{
						this.MassDifferencePPM=Convert.ToDouble(reader.ReadString());
					}
					else if (reader.Name == "delta_m")
					{
						this.DeltaM=true;
					}
					reader.Read();
					while(reader.NodeType==XmlNodeType.Whitespace) reader.Read();
				}
				reader.ReadEndElement();
			}
		}
		#endregion

		/// <summary>
		/// Are they the same?
		/// </summary>
		public static bool operator ==(libPUF.Match a,libPUF.Match b)
		{
			if((object) a == null && (object) b == null) return true;
			else if((object) a == null || (object) b == null) return false;
			// Both mass differences use exact double equality with no tolerance.
			return (a.ID==b.ID && a.MassDifferenceDA==b.MassDifferenceDA && a.MassDifferencePPM==b.MassDifferencePPM && a.DeltaM==b.DeltaM);
		}

		/// <summary>
		/// Are they different?
		/// </summary>
		public static bool operator !=(libPUF.Match a,libPUF.Match b)
		{
			return !(a==b);
		}

		public override bool Equals(object obj)
		{
			if(obj==null || obj.GetType()!=this.GetType()) return false;
			return this==(libPUF.Match) obj;
		}

		public override int GetHashCode()
		{
			// XORs the hashes of the same four fields that == compares, so equal matches get equal
			// hash codes.
			int hc=0;
			hc^=this._id.GetHashCode();
			hc^=this._mass_diff_Da.GetHashCode();
			hc^=this._mass_diff_ppm.GetHashCode();
			hc^=this._delta_m.GetHashCode();
			return hc;
		}

		public int CompareTo(object obj)
		{
			// For null or an object of another type, this instance is reported as the smaller one.
			if(obj==null) return -1;
			if(obj.GetType()!=this.GetType()) return -1;
			libPUF.Match o=(libPUF.Match) obj;
			// Order is by id, then the Da difference, then the ppm difference, then DeltaM with
			// false before true. For example, ids 3 and 5 give a negative result whatever the
			// masses are.
			if(this._id!=o._id) return this._id.CompareTo(o._id);
			if(this._mass_diff_Da!=o._mass_diff_Da) return this._mass_diff_Da.CompareTo(o._mass_diff_Da);
			if(this._mass_diff_ppm!=o._mass_diff_ppm) return this._mass_diff_ppm.CompareTo(o._mass_diff_ppm);
			if(this._delta_m!=o._delta_m) return this._delta_m.CompareTo(o._delta_m);
			return 0;
		}
	}
}
