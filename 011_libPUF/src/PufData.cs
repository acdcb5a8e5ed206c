using System;
using System.Xml.Serialization;

namespace libPUF
{
	/// <summary>
	/// This is to be the base class for all data classes.
	/// Extended by Hit, MassList, MatchingMass, etc.
	/// Needed to ensure version number and any other BASIC
	/// functionality
	/// </summary>
	public class PufData : IDisposable
	{
		/// <summary>
		/// Version compared against by CheckVersion: 1.1.
		/// </summary>
		public static readonly int VERSION_MAJOR = 1;
		public static readonly int VERSION_MINOR = 1;

		protected string _version = "1";
		public PufData()
		{
		}
		protected PufData(PufData pd)
		{
		}

		/// <summary>
		/// Standard dispose pattern: subclasses override Dispose(bool) and call the base.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		~PufData()
		{
			Dispose(false);
		}

		/// <summary>
		/// Gives the type of a PUF data file given the path
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string[] GetFileType(string path)
		{
			string type="", ver="";
			// Only the first element is read. Its name is the file type and its version attribute
			// is the version.
			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(path);
			// No external DTD or entity is fetched while reading the header.
			reader.XmlResolver = null;
			while (reader.Read())
			{
				if (reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					type = reader.Name;
					ver = reader.GetAttribute("version");
					break;
				}
			}
			reader.Close();
			// An empty attribute counts as "1". A missing attribute leaves null, which
			// CheckVersion reports as -1.
			if (ver=="")
				ver="1";
			return  new string[]{type,ver};
		}

		/// <summary>
		/// Returns 1 if neew ver > old ver (newer)
		/// 0 if same
		/// -1 if old ver > new ver (older)
		/// </summary>
		/// <param name="versStr"></param>
		/// <returns></returns>
		public static int CheckVersion(string versStr)
		{
			if (versStr == null || versStr.Equals(""))
				return -1;
			// "1.2" returns 1, "2" is read as 2.0, and ".5" as 0.5, which returns -1. The minor
			// part is numeric, so "1.10" is newer than 1.1. Non-numbers, values beyond Int16, or a
			// second dot as in "1.2.3" make Convert.ToInt16 throw.
			int dotInd = versStr.IndexOf(".");
			int major,minor;
			if (dotInd > 0)
			{
				major = Convert.ToInt16(versStr.Substring(0,dotInd));
				minor = Convert.ToInt16(versStr.Substring(dotInd+1,
					versStr.Length-dotInd-1));
			}
			else if (dotInd < 0)
			{
				major = Convert.ToInt16(versStr);
				minor = 0;
			}
			else
			{
				major = 0;
				minor = Convert.ToInt16(versStr);
			}
			if (major < VERSION_MAJOR)
				return -1;
			else if (major > VERSION_MAJOR)
				return 1;
			else //major matches
			{
				if (minor < VERSION_MINOR)
					return -1;
				else if (minor > VERSION_MINOR)
					return 1;
				else
					return 0;
			}
		}

		/// <summary>
		/// Returns 1 if this ver > old ver (newer)
		/// 0 if same
		/// -1 if old ver > this ver (older)
		/// </summary>
		/// <returns></returns>
		public int CheckVersion()
		{
			return CheckVersion(_version);
		}
		/// <summary>
		/// Returns 1 if this ver is newer than PUF's current local ver
		/// 0 if same
		/// -1 if this ver is older than the current ver
		/// </summary>
		/// <param name="searchXml"></param>
		/// <returns></returns>
		public static int CheckFileVersion(string searchXml)
		{
			return PufData.CheckVersion(PufData.GetFileType(searchXml)[1]);
		}
	}
}
