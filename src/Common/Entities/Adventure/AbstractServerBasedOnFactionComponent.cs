/*
 * Server logic that keeps one faction-specific map entity spawned at this entity's position,
 * choosing the blueprint by faction. The faction comes either from the ground theme under the
 * entity, as theme plus one, or from the owning team. Each respawn destroys the previously spawned
 * entity, creates a new state with ownership, level and broken data copied in, and broadcasts it
 * to all players. The spawned entity's id is kept in OverridableData.CurrentlySpawnedMapEntityId,
 * which every path reads to decide whether to spawn or replace. When AllowChangesDuringGamePlay is
 * set, Initialize subscribes to level or claim events and Dispose unsubscribes.
 */
using System;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public abstract class AbstractServerBasedOnFactionComponent<T> : AbstractAdventureMapEntityComponent<T, EmptyMapEntityComponentStaticData, IBasedOnFactionComponent>, IServerMapEntityComponent where T : BasedOnFactionComponentOverridableData
	{
		[Inject] private IServerCommandProcessor _commandProcessor;

		[Inject(Optional = true)] private IServerAdventureFacade _adventureFacade;

		/// <summary>
		/// -1 means no theme recorded yet, so the first HandleMapChanged call always differs from
		/// it and spawns.
		/// </summary>
		private int _lastSetTheme = -1;

		public override void Initialize()
		{
			switch (OverridableData.Type)
			{
				case BasedOnFactionComponentType.DependingOnGroundTheme:
					if (OverridableData.AllowChangesDuringGamePlay)
					{
						// The facade is an optional injection, so without one no theme updates are
						// registered.
						_adventureFacade?.Level.RegisterForUpdates(Entity.Position, HandleMapChanged);
					}

					// Spawn only if nothing is spawned yet, so data that already holds a spawned
					// id keeps that entity instead of creating a second one.
					if (OverridableData.CurrentlySpawnedMapEntityId < 0)
					{
						HandleMapChanged();
					}
					break;
				case BasedOnFactionComponentType.DependingOnOwningFaction:
					if (_adventureFacade != null)
					{
						if (OverridableData.CurrentlySpawnedMapEntityId < 0)
						{
							if (OverridableData.StartingTeam.Team != StartingTeamType.Unclaimed)
							{
								ITeamState teamState = _adventureFacade.Teams.Get(OverridableData.StartingTeam.Team);
								if (teamState != null)
								{
									// The entity gets the starting team's faction either way, but
									// ownership goes to that team only when IsCurrentlyOwned is
									// set, otherwise to the neutral team (or -1 if none exists).
									HandleFactionChanged(teamState.FactionIndex, OverridableData.IsCurrentlyOwned ? teamState.Id : GetNeutralTeamId());
								}
								else
								{
									// This return leaves Initialize, so the location status,
									// base.Initialize and theme recording below do not run for
									// this entity.
									if(OverridableData.RemoveIfNoPlayer)
									{
										return;
									}
									
									// Fall through to map based choice if not part of game
									HandleMapChanged();
								}
							}
							else
							{
								// If no specific faction, fall through to map based faction
								HandleMapChanged();
							}
						}

						// Claims can change the faction later, so the handler is hooked only when
						// changes during play are allowed.
						if (OverridableData.AllowChangesDuringGamePlay &&
						    OverridableData.Type == BasedOnFactionComponentType.DependingOnOwningFaction)
						{
							_adventureFacade.Commands.OnMapEntityClaimed += HandleMapEntityClaimed;
						}
					}
					break;
			}

			// The placeholder entity is made non-blocking on the map, since the spawned entity
			// stands at the same position.
			if (Entity.TryGetComponent<ILocationComponent>(out var locationComponent))
			{
				locationComponent.SetStatus(LocationComponentStatus.BlocksNone);
			}

			base.Initialize();

			if (_adventureFacade != null)
			{
				// Records the theme after any spawn, so a later level update with the same theme
				// does not respawn.
				_lastSetTheme = _adventureFacade.Level.GetTheme(Entity.Position);
			}
		}

		/// <summary>
		/// Unsubscribing and base.Dispose both happen only inside this check, so with
		/// AllowChangesDuringGamePlay off, Dispose does nothing.
		/// </summary>
		public override void Dispose()
		{
			if (OverridableData.AllowChangesDuringGamePlay)
			{
				switch (OverridableData.Type)
				{
					case BasedOnFactionComponentType.DependingOnGroundTheme:
						_adventureFacade?.Level.UnregisterForUpdates(HandleMapChanged);
						break;
					case BasedOnFactionComponentType.DependingOnOwningFaction:
						if (_adventureFacade != null)
						{
							_adventureFacade.Commands.OnMapEntityClaimed -= HandleMapEntityClaimed;
						}
						break;
				}

				base.Dispose();
			}
		}

		/// <summary>
		/// Without a facade the theme is taken as 0. Example: a theme change from 1 to 2 stores 2
		/// and asks for faction index 3, while a repeat of 2 returns early.
		/// </summary>
		private void HandleMapChanged()
		{
			int newTheme = 0;
			if (_adventureFacade != null)
			{
				newTheme = _adventureFacade.Level.GetTheme(Entity.Position);
			}

			if (newTheme == _lastSetTheme)
			{
				return;
			}

			_lastSetTheme = newTheme;
			HandleFactionChanged(newTheme + 1);
		}

		/// <summary>
		/// Only claims of the entity this component spawned matter. The claiming commander's team
		/// decides the new faction and becomes the owner of the respawned entity.
		/// </summary>
		private void HandleMapEntityClaimed(OnMapEntityClaimedPayload payload)
		{
			if (_adventureFacade == null)
			{
				return;
			}

			if (payload.MapEntityId != OverridableData.CurrentlySpawnedMapEntityId)
			{
				return;
			}
			
			ICommanderState commanderState = _adventureFacade.Commanders.Get(payload.InteractorId);
			if (commanderState == null)
			{
				return;
			}


			ITeamState teamState = _adventureFacade.Teams.Get(commanderState.TeamId);
			HandleFactionChanged(teamState.FactionIndex, commanderState.TeamId);
		}

		/// <summary>
		/// Returns the id of the first team marked neutral, or -1 if there is none.
		/// </summary>
		private int GetNeutralTeamId()
		{
			return _adventureFacade.Teams.All.FirstOrDefault(x => x.GetIsNeutral())?.Id ?? 
			       -1;
		}

		/// <summary>
		/// Used for theme changes: the faction changes, but the owner of the current spawned entity
		/// is kept, with the neutral team as owner when that lookup gives -1.
		/// </summary>
		private void HandleFactionChanged(int factionIndex)
		{
			var entityOwningTeamId = _adventureFacade.MapEntities.GetOwningTeamId(OverridableData.CurrentlySpawnedMapEntityId);
			int owningTeamId = ((entityOwningTeamId != -1) ?  entityOwningTeamId : GetNeutralTeamId());
			HandleFactionChanged(factionIndex, owningTeamId);
		}
		
		/// <summary>
		/// If the faction has no mapped blueprint, nothing is destroyed or spawned and the current
		/// entity stays.
		/// </summary>
		private void HandleFactionChanged(int factionIndex, int owningTeamId)
		{
			if (!OverridableData.TryGetFactionBlueprintId(factionIndex, out ushort blueprintId))
			{
				return;
			}

			if (OverridableData.CurrentlySpawnedMapEntityId >= 0)
			{
				// The old entity is destroyed before the new state is created, so at most one
				// spawned entity is tracked at a time.
				_commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(OverridableData.CurrentlySpawnedMapEntityId, DestroyReason.None));
			}

			// Position components are cast to byte, so coordinates are expected to lie in 0–255.
			var spawnEntity = new MapEntityFormat((byte)Entity.Position.x, (byte)Entity.Position.y, blueprintId, name: Entity.Name);
			var state = _adventureFacade.MapEntities.CreateState(spawnEntity);
			if (state.TryGetComponentData<ClaimableComponentOverridableData>(out var claimableComponentOverridableData))
			{
				// The given team becomes both the original and the current claimant of the new
				// entity.
				claimableComponentOverridableData.OriginalOwnerTeamId = owningTeamId;
				claimableComponentOverridableData.ClaimedTeamId = owningTeamId;
			}
			
			if (state.TryGetComponentData<LevelComponentOverridableData>(out var levelComponentOverridableData))
			{
				levelComponentOverridableData.Level = OverridableData.StartingLevel;
			}

			if (Entity.TryGetComponent<IIsBrokenComponent>(out var isBrokenComponent) &&
			    state.TryGetComponentData<IsBrokenComponentOverridableData>(out var isBrokenData))
			{
				isBrokenData.IsBroken = isBrokenComponent.IsBroken;
				isBrokenData.Identifier = isBrokenComponent.Identifier;
				isBrokenData.TextKey = isBrokenComponent.TextKey;
				isBrokenData.SoundKey = isBrokenComponent.SoundKey;
			}


			// Subclasses adjust the new state here, before its id is stored and before it is
			// broadcast, so their changes are part of the state all players receive.
			ModifyOverrideableData(state, OverridableData);
			OverridableData.CurrentlySpawnedMapEntityId = state.Id;
			_commandProcessor.ProcessServerResponse(new CreateAdventureMapEntityCommand.Response((MapEntityState)state), ResponseProcessType.AllPlayers);
		}

		/// <summary>
		/// Hook for subclasses; the default changes nothing.
		/// </summary>
		protected virtual void ModifyOverrideableData(IMapEntityState state, T overridableData)
		{
		}

		/// <summary>
		/// Interactions and triggers on this entity need no server handling.
		/// </summary>
		public void HandleInteractResult(int interactorId, IMapEntityResult result)
		{
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
		{
		}
	}
}
