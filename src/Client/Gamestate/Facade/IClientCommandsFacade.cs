/*
 * Adds client-side event callbacks to the shared commands facade. They cover commander storage in
 * buildings, skills, experience and max level, attacks, resources, battles shown and hidden, turn
 * style, fleeing hostiles, map entity level-ups, sieges, razing, occupation, conversion and
 * looting, artifacts and the artifact market, forced interactions, and disconnects.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Client.Logging.EventPayloads;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	public interface IClientCommandsFacade : ICommonCommandsFacade
	{
		Action<int, int> OnCommanderStoredInBuilding { get; set; }
		Action<int, int> OnCommanderEjectedFromBuilding { get; set; }
		Action<ICommanderState, List<SkillReference>> OnCommanderSkillSelection { get; set; }
		Action<CommanderGainedXpPayload> OnCommanderGainedXP { get; set; }
		Action<ICommanderState, SkillReference> OnCommanderSkillAdded { get; set; }
		/// <summary>
		/// The attack callback passes two commander states, a MapFormat and two int arrays.
		/// </summary>
		Action<ICommanderState, ICommanderState, MapFormat, int[], int[]> OnCommanderAttackInitiated { get; set; }
		Action<ICommanderState> OnCommanderReachedMaxLevel { get; set; }
		Action<ResourceUpdatedPayload> OnResourceUpdated { get; set; }
		Action<int, int> OnBattleShown { get; set; }
		Action<int, int> OnBattleHidden { get; set; }
		/// <summary>
		/// Raised when the turn style of the round changes.
		/// </summary>
		Action OnTurnStyleUpdated { get; set; }
		Action<HostileFledPayload> OnHostileFled { get; set; }
		Action<int> OnMapEntityLevelUp { get; set; }
		Action<int> OnMapEntityLevelUpWalls { get; set; }
		Action<int, MapEntityClaimState> OnMapEntitySiegeStateChanged { get; set; }
		Action<int, int> OnMapEntityRazeStarted { get; set; }
		Action<int, int> OnMapEntityOccupy { get; set; }
		Action<OnMapEntityConvertPayload> OnMapEntityConvertStarted { get; set; }
		Action<int, int> OnMapEntityLoot { get; set; }
		Action<int, bool> OnArtifactChanged { get; set; }
		Action<ArtifactMarketUpdatedPayoad> OnArtifactMarketUpdated { get; set; }
		Action<ForceInteractMapEntityCommand.Response> OnForceInteractWithMapEntity { get; set; }

		/// <summary>
		/// IClientBattleCommandsFacade declares a callback with this same payload type.
		/// </summary>
		Action<ClientDisconnectedPayload> OnClientDisconnected { get; set; }

		/// <summary>
		/// This is the only method here, and every other member is a settable callback; it takes a
		/// team id and a decision type.
		/// </summary>
		void MakeDisconnectedTeamDecision(
			int teamId,
			DisconnectedTeamDecisionType decisionType);
	}
}
