/*
 * Declares result codes and two plain structs that hold float values alongside an integer.
 */
namespace PPL_Interface
{
	public enum PPL_Result
	{
		OK = 0,
		/// <summary>
		/// Shares zero with OK, so either name compares equal.
		/// </summary>
		PPL_NO_ERROR = OK,
		Bad_Parameter = 100,
		No_Memory = 200,
		Model_Failed = 300,
		Fail = 400,
		Bad_Sequence = 500
	}

	public struct XYC
	{
		public float x;
		public float y;
		public int c;
	}

	public struct XYZC
	{
		public float x;
		public float y;
		public float xerr;
		public int c;
	}
}
