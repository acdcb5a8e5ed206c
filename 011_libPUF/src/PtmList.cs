/*
 * A ModificationList built with the "ptm_list" argument, plus a copying constructor.
 */
namespace libPUF
{
	public class PTMList : ModificationList
	{
		public PTMList () : base ("ptm_list")
		{
		}
	    
		public PTMList (PTMList pl) : base (pl) { }
	}
}
