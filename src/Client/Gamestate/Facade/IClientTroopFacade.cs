/*
 * Adds per-troop display data by id: name, description, visual and audio definitions, and
 * adventure details. Details can also be built from a faction index, unit index, size and upgrade
 * type, or from a troop reference, and both of those forms also take bacteriaAlteredMaxTroopSize.
 */
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public interface IClientTroopFacade : ICommonTroopFacade
	{
		string GetName(int id);
		string GetDescription(int id);
		IVisualUnitDefinition GetVisualDefinition(int id);
		IAudioUnitDefinition GetAudioDefinition(int id);
		AdventureTroopDetails GetDetails(int id);
		AdventureTroopDetails GetDetails(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType, int bacteriaAlteredMaxTroopSize);
		AdventureTroopDetails GetDetails(TroopReference troopReference, int bacteriaAlteredMaxTroopSize);
	}
}
