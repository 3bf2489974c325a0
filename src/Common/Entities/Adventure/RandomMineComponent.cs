/*
 * Turns a placeholder into a concrete resource mine of a randomly chosen kind. The overridable
 * data holds one level-editor flag per resource, and GetRandomFormat picks one enabled kind with
 * equal chance. Create uses it to add the mine's states directly. The server component's
 * Initialize picks a kind and creates each state, giving any claimable state the placeholder's
 * owner or the neutral team. It sends each state as a create response, then requests destruction
 * of the placeholder entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure {
	public class RandomMineComponent : AbstractMapEntityComponentBlueprint {
		public override IMapEntityComponentOverridableData CreateOverridableData() {
			return new RandomMineComponentOverridableData();
		}

		public override Type ServerComponentType => typeof(ServerRandomMineComponent);
		public override Type ClientComponentType => typeof(ClientRandomMineComponent);
	}


	[Serializable]
	public class RandomMineComponentOverridableData : IGhostComponentOverridableData {
		[LevelEditor("LevelEditor/OwningTeam")] public StartingTeamInfo StartingTeam = new StartingTeamInfo();
		[LevelEditor("Common/Resource/Gold")] public bool Gold = false;
		[LevelEditor("Common/Resource/Wood")] public bool Wood;
		[LevelEditor("Common/Resource/Stone")] public bool Stone;
		[LevelEditor("Common/Resource/AncientAmber")] public bool AncientAmber = true;
		[LevelEditor("Common/Resource/Glimmerweave")] public bool Glimmerweave = true;
		[LevelEditor("Common/Resource/CelestialOre")] public bool CelestialOre = true;

		public bool DestroyInstantly => true;

		/// <summary>
		/// Does nothing when every resource flag is off; the passed mapEntityFormat is not used.
		/// </summary>
		public void Create(IContext serverContext, Vector2Int position, MapEntityFormat mapEntityFormat) {
			MapEntityFormat format = GetRandomFormat(position);

			if (format == null) {
				return;
			}
			
			IServerAdventureFacade facade = serverContext.GetInstance<IServerAdventureFacade>();
			
			// One format can expand into several states, and each one is added.
			foreach (IMapEntityState state in facade.MapEntities.CreateAllStates(format, StartingTeam, -1)) {
				facade.MapEntities.AddState(state);
			}
		}
		
		/// <summary>
		/// Returns null when no flag is set. Otherwise it shuffles the candidates and takes the
		/// first, so with three enabled kinds each has a one-in-three chance. Every call rolls
		/// again.
		/// </summary>
		public MapEntityFormat GetRandomFormat(Vector2Int position) {
			var possibleResources = new List<AdventureMapEntities>();

			if (Gold) {
				possibleResources.Add(AdventureMapEntities.Resource_Mine_Gold);
			}

			if (Wood) {
				possibleResources.Add(AdventureMapEntities.Resource_Mine_Wood);
			}

			if (Stone) {
				possibleResources.Add(AdventureMapEntities.Resource_Mine_Stone);
			}

			if (AncientAmber) {
				possibleResources.Add(AdventureMapEntities.Resource_Mine_Ancient_Amber);
			}

			if (Glimmerweave) {
				possibleResources.Add(AdventureMapEntities.Resource_Mine_Glimmerweave);
			}

			if (CelestialOre) {
				possibleResources.Add(AdventureMapEntities.Resource_Mine_Celestial_Ore);
			}

			if (possibleResources.Count == 0) {
				return null;
			}

			possibleResources.Shuffle();
			
			// The chosen AdventureMapEntities value is cast to ushort and used as the blueprint
			// id.
			return new MapEntityFormat((byte) position.x, (byte) position.y, (ushort) possibleResources.First(), null);
		}
	}

	public class
		ClientRandomMineComponent : AbstractAdventureMapEntityComponent<RandomMineComponentOverridableData,
			EmptyMapEntityComponentStaticData, IRandomMineComponent>, IClientMapEntityComponent {
	}

	public class
		ServerRandomMineComponent : AbstractAdventureMapEntityComponent<RandomMineComponentOverridableData,
			EmptyMapEntityComponentStaticData, IRandomMineComponent>, IServerMapEntityComponent {
		[Inject]
		private IServerCommandProcessor _commandProcessor;

		[Inject]
		private IServerAdventureFacade _adventureFacade;

		public void HandleInteractResult(int interactorId, IMapEntityResult result) {
		}

		public override void Initialize() {
			// Uses the id of the first team flagged neutral, or -1 when there is none.
			int neutral = _adventureFacade.Teams.All.FirstOrDefault(x => x.GetIsNeutral())?.Id ?? -1;

			int owningTeamOnCreation = _adventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
			// A placeholder with no owner (-1) makes the mine neutral.
			owningTeamOnCreation = owningTeamOnCreation != -1 ? owningTeamOnCreation : neutral;

			// This roll is separate from any call to Create, because GetRandomFormat shuffles
			// again each time.
			MapEntityFormat randomFormat = OverridableData.GetRandomFormat(Entity.Position);
			if (randomFormat != null) {
				foreach (IMapEntityState state in _adventureFacade.MapEntities.CreateAllStates(randomFormat, OverridableData.StartingTeam, -1)) {
					var claimableComponent = state.GetComponentData<ClaimableComponentOverridableData>();
					if (claimableComponent != null) {
						// Both the original and the current claimer are set, so the new mine
						// starts out claimed by that team.
						claimableComponent.OriginalOwnerTeamId = owningTeamOnCreation;
						claimableComponent.ClaimedTeamId = owningTeamOnCreation;
					}

					CreateAdventureMapEntityCommand.Response instruction =
						new CreateAdventureMapEntityCommand.Response((MapEntityState) state);
					_commandProcessor.ProcessServerResponse(instruction);
				}
			}


			// The placeholder is destroyed even when no mine was created because every flag was
			// off.
			DestroyMapEntityCommand.Request request = new DestroyMapEntityCommand.Request(Entity.Id);
			_commandProcessor.ProcessServerRequest(request);
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder) {
		}
	}
}
