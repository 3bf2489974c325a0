/*
 * Declares a single parameterless operation, SaveCompletedLevel, that returns nothing.
 */
namespace SongsOfConquest.Client.Adventure.Campaign
{
	public interface IAdventureCampaignSaver
	{
		void SaveCompletedLevel();
	}
}
