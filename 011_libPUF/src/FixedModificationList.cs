namespace libPUF
{
	public class FixedModificationList : ModificationList
	{
		/// <summary>
		/// Passes "fixed_modification_list" to the ModificationList base constructor.
		/// </summary>
		public FixedModificationList () : base ("fixed_modification_list")
		{
		}

		/// <summary>
		/// Copy construction is left entirely to the base; a null source gives an empty list
		/// named as a new one is.
		/// </summary>
		public FixedModificationList (FixedModificationList fml) : base (fml ?? new FixedModificationList())
		{
		}
	}
}
