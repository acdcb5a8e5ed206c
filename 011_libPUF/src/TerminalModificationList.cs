namespace libPUF
{
	public class TerminalModificationList : ModificationList
	{
		/// <summary>
		/// Passes "terminal_modification_list" to the ModificationList base constructor.
		/// </summary>
		public TerminalModificationList () : base ("terminal_modification_list")
		{
		}

		/// <summary>
		/// Copy construction is left entirely to the base; a null source gives an empty list
		/// named as a new one is.
		/// </summary>
		public TerminalModificationList (TerminalModificationList tml) : base (tml ?? new TerminalModificationList())
		{
		}
	}
}
