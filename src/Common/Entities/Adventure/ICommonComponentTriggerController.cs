/*
 * Contract that decides whether a map entity or a commander can be triggered. Entity checks
 * receive the trigger data, an interaction restriction, the commander id, the entity, the
 * component type and an optional identifier that defaults to null.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public interface ICommonComponentTriggerController
	{
		/// <summary>
		/// Validates onGoingWarnings to prevent selecting
		/// </summary>
		MapEntityValidationResult CanTriggerMapEntity(List<TriggerData> triggerData, InteractionRestriction restriction, int commanderId, IMapEntity entity, Type componentType, string identifier = null);
		CanTriggerCommanderResult CanTriggerCommander(ICommanderState interactingCommander, CommanderTriggerData triggerData);
	}
}
