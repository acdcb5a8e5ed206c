using System;
using System.IO;
using System.Text.RegularExpressions;

namespace libPUF
{
	/// <summary>
	/// Reads mass nodes from a PKL file
	/// </summary>
	public class PKLReader : StreamReader
	{
		public PKLReader(Stream stream) : base(stream)
		{
		}

		/// <summary>
		/// FileMode.Open requires the file to exist. The stream closes when the reader is closed.
		/// </summary>
		public PKLReader(string path) : this(new FileStream(path,
			FileMode.Open, FileAccess.Read))
		{
		}

		/// <summary>
		/// Reads one MassNode from a PKL file
		/// </summary>
		/// <returns></returns>
		public MassNode ReadMassNode()
		{
			string tmpstr = ReadLine();
			Regex r = new Regex(@"(.+)[\t\s]+(.+)[\t\s]+(.+)[\t\s]+(.+)[\t\s]+(.+)");
			System.Text.RegularExpressions.Match m = r.Match(tmpstr);
			return new MassNode(Convert.ToDouble(m.Groups[1].Value),
				Convert.ToDouble(m.Groups[2].Value),
				Convert.ToDouble(m.Groups[3].Value),
				Convert.ToDouble(m.Groups[4].Value),
				Convert.ToDouble(m.Groups[5].Value));
		}

		/// <summary>
		/// Reads multiple MassNodes from a PKL file.	Uses ReadMassNode
		/// to read one MassNode at a time.
		/// </summary>
		/// <returns></returns>
		public MassNodeList ReadMassNodeList()
		{
			MassNodeList ret = new MassNodeList();
			//reads in the whole file
			while (Peek() != -1)
			{
				// Goes through Add, which numbers nodes that lack a positive ID.
				ret.Add(ReadMassNode());
			}
			return ret;
		}

	}
}
