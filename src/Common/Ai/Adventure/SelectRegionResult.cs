using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public enum SelectRegionResult : int
	{
		/// <summary>
		/// Each result combines two choices: whether the region is selected and whether expansion
		/// continues beyond it.
		/// </summary>
		SelectAndExpand		= 0,
		SelectAndStopExpand	= 1,
		Expand				= 2,
		StopExpand			= 3,
	}
}
