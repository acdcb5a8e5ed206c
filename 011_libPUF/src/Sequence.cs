using System;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// A protein sequence as the PUF file holds it: the residues, the format they are written in,
	/// and the text shown for them, each a child element (resid, format, display).
	/// </summary>
	public class Sequence : PufData, IComparable
	{
		private string _resid;
		private string _format;
		private string _display;

		public Sequence()
		{
		}

		/// <summary>
		/// A null source gives an empty sequence.
		/// </summary>
		public Sequence(Sequence s)
		{
			if (s != null)
			{
				_resid = s._resid;
				_format = s._format;
				_display = s._display;
			}
		}

		[XmlElement("resid")]
		public string Resid
		{
			get { return _resid; }
			set { _resid = value; }
		}

		[XmlElement("format")]
		public string Format
		{
			get { return _format; }
			set { _format = value; }
		}

		[XmlElement("display")]
		public string Display
		{
			get { return _display; }
			set { _display = value; }
		}

		public static bool operator ==(Sequence a, Sequence b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
			return a._resid == b._resid && a._format == b._format && a._display == b._display;
		}
		public static bool operator !=(Sequence a, Sequence b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType()) return false;
			return this == (Sequence)obj;
		}
		public override int GetHashCode()
		{
			int h = 0;
			if (_resid != null) h ^= _resid.GetHashCode();
			if (_format != null) h ^= _format.GetHashCode();
			if (_display != null) h ^= _display.GetHashCode();
			return h;
		}

		/// <summary>
		/// Orders by residues, then format, then display text (ordinal); anything that is not a
		/// Sequence sorts first, as in the hit classes.
		/// </summary>
		public int CompareTo(object obj)
		{
			Sequence s = obj as Sequence;
			if (s == null)
				return -1;
			int c = string.CompareOrdinal(_resid, s._resid);
			if (c != 0) return c;
			c = string.CompareOrdinal(_format, s._format);
			if (c != 0) return c;
			return string.CompareOrdinal(_display, s._display);
		}
	}
}
