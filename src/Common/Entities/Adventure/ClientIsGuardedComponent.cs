/*
 * On the client, turns an interaction with a guarded entity into an attack-or-flee popup. The
 * title is built from the total size of the guard troops and the first troop's faction, and the
 * message adds the interactor's threat level against those troops. The interaction result is sent
 * only when the player confirms. The base Interact runs right after the question is raised,
 * without waiting for the answer.
 */
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class ClientIsGuardedComponent : CommonIsGuardedComponent, IClientMapEntityComponent
	{
		[Inject] private IMenuSystemManager _menuSystemManager;
		[Inject] private ILocalizationHandler _localizationHandler;

		public override void Interact(int interactorId, Vector2Int interactionPoint)
		{
			TroopReference[] troops = GetTroops();
			// Assumes at least one troop, because First() throws on an empty array.
			int encounterFactionIndex = troops.First().FactionIndex;

			string encounterName = _localizationHandler.GetText(Entity.NameKey);
            string encounterTitle = AdventureDetailUtilities.GetLocalizedHostileName(_localizationHandler,
	            string.Empty,
	            troops.Sum(troop => troop.Size), ScoutingDetailLevel.Close,
	            FactionLookup.GetBaseFactionNameKey(encounterFactionIndex),
	            FactionLookup.GetFaction(encounterFactionIndex).NameKey);
            
            ThreatLevelPayload threatPayload = AdventureFacade.Commanders.GetThreatLevel(troops, interactorId);
			
			// The threat level's integer value picks the localization key, and the text is tinted
			// with that level's colour.
			string localizedThreatLevel = $"Adventure/ThreatLevel/{(int) threatPayload.threatLevel}".Localize(_localizationHandler)
				.Color(threatPayload.threatLevel.GetColor(false));

			var commanderState = AdventureFacade.Commanders.Get(interactorId);
			int factionIndex = AdventureFacade.Teams.Get(commanderState.TeamId).FactionIndex;
			string commanderName = AdventureFacade.Commanders.GetName(interactorId);
			int color = AdventureFacade.Teams.Get(commanderState.TeamId).Color;
			string message = _localizationHandler.GetText("MapEntities/IsGuarded/AttackQuestion", encounterTitle, encounterName) + "\n" +
			                 "Commanders/Tooltip/ThreatLevel".Localize(_localizationHandler, commanderName) + ": " +
			                 localizedThreatLevel;

			// The popup uses the interactor's team faction and colour and shows the guard troops.
			// Wait runs the callback once the player answers.
			_menuSystemManager.Main.AskQuestion(encounterName, message,
					_localizationHandler.GetText("MapEntities/IsGuarded/AttackQuestion/Confirm"),
					_localizationHandler.GetText("MapEntities/IsGuarded/AttackQuestion/Flee"),
					factionIndex, color,
					"Adventure_IsGuardedPopup",
					null,
					troops)
				.Wait(result =>
				{
					if (result.Success)
						SendInteractionResult(interactorId, interactionPoint);
				});
			base.Interact(interactorId, interactionPoint);
		}
	}
}
