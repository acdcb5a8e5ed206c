/*
 * Decodes the older fixed-size .out header record from raw bytes into typed fields, which
 * Out.ReadOut then copies into the current header type for versions 4 and lower.
 */
using System;
using System.IO;
using System.Text;

namespace ThermoFisher.UnifiedSearchFile
{
	public class OutHeaderRev1
	{
		public OutHeaderRev1()
		{
			this.PeptideMass		= 0.0;
			this.Intensity			= 0.0f;
			this.LowestSp			= 0.0f;
			this.SearchTime			= 0.0f;
			this.Charge				= 0;
			this.Duplicates			= 0;
			this.MatchedPeptides	= 0;
			this.NumAminoAcids		= 0;
			this.NumProteins		= 0;
			this.Peptides			= 0;
			this.Active				= 0;
			this.Computer			= new char[20];
			this.DateTime			= new char[32];
		}

		public short		Active { get; set; }

		public short		Charge { get; set; }

		public char[]		Computer { get; set; }

		public char[]		DateTime { get; set; }

		public short		Duplicates  { get; set; }

		public float		Intensity { get; set; }

		public float		LowestSp { get; set; }

		public int			MatchedPeptides { get; set; }

		public int			NumAminoAcids { get; set; }

		public int			NumProteins { get; set; }

		public double		PeptideMass { get; set; }

		public short		Peptides { get; set; }

		public float		SearchTime { get; set; }

		/// <summary>
		/// Reads little-endian fields in record order. With ASCII encoding each char takes one
		/// byte, and the char counts come from the arrays set in the constructor, 20 and 32.
		/// </summary>
		public virtual void ConvertBuffer(byte[] buffer)
		{
			using (MemoryStream stream = new MemoryStream(buffer))
			{
				using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
				{
					this.PeptideMass		= reader.ReadDouble();
					this.Intensity			= reader.ReadSingle();
					this.LowestSp			= reader.ReadSingle();
					this.SearchTime			= reader.ReadSingle();
					this.MatchedPeptides	= reader.ReadInt32();
					this.NumAminoAcids		= reader.ReadInt32();
					this.NumProteins		= reader.ReadInt32();
					this.Charge				= reader.ReadInt16();
					this.Duplicates			= reader.ReadInt16();
					this.Peptides			= reader.ReadInt16();
					this.Active				= reader.ReadInt16();
					this.Computer			= reader.ReadChars(this.Computer.Length);
					this.DateTime			= reader.ReadChars(this.DateTime.Length);
				}
			}
		}

		/// <summary>
		/// One double, three floats, three ints and four shorts take 8+12+12+8 = 40 bytes, and the
		/// 52 one-byte chars bring the record to 92.
		/// </summary>
		public virtual int Size()
		{
			return 92;
		}
	}
}
