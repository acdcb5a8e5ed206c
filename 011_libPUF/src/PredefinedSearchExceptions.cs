/*
 * Exceptions for predefined search lists; OldPSLException can also carry the list's version
 * string.
 */
using System;

namespace libPUF
{
	public class InvalidPSLException : System.Exception
	{
		public InvalidPSLException(string message) : base(message) {}
		public InvalidPSLException(string message, Exception innerException) : base(message, innerException) {}
	}

	public class OldPSLException : System.Exception
	{
		/// <summary>
		/// Set only by the three-argument constructor; otherwise it stays null.
		/// </summary>
		public string version;
		public OldPSLException(string message) : base (message) {}
		public OldPSLException(string message, Exception innerException) : base(message, innerException) {}
		public OldPSLException(string message, Exception innerException, string version) : base(message, innerException) 
		{
			this.version = version;
		}
	}
}
