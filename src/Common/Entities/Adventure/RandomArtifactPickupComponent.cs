/*
 * Handles a map pickup that holds an artifact drawn by tier and category. The blueprint puts the
 * tier and category into static data. Code outside these classes fills in the concrete artifact
 * through SetArtifact. The client shows the pickup and sends the interaction result. The AI offers
 * a single pooled interact action, and the server hands the pickup to the shared artifact-pickup
 * processing as a newly created artifact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Collections;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure {
	public class RandomArtifactPickupComponent : ArtifactPickupComponent {
		[SerializeField]
		private ArtifactCategory _category;

		/// <summary>
		/// Defaults to ArtifactTier.Random unless it is set in the inspector.
		/// </summary>
		[SerializeField]
		private ArtifactTier _tier = ArtifactTier.Random;

		public override IMapEntityComponentStaticData CreateStaticData() {
			return new RandomArtifactPickupComponentStaticData {Tier = _tier, Category = _category};
		}


		public override Type ServerComponentType => typeof(ServerRandomArtifactPickupComponent);
		public override Type ClientComponentType => typeof(ClientRandomArtifactPickupComponent);
		public override Type AIComponentType => typeof(AIRandomArtifactPickupComponent);
	}


	public class RandomArtifactPickupComponentStaticData : IMapEntityComponentStaticData {
		public ArtifactTier Tier;
		public ArtifactCategory Category;
	}


	public abstract class CommonRandomArtifactPickupComponent :
		AbstractAdventureMapEntityComponent<ArtifactPickupComponentOverridableData, RandomArtifactPickupComponentStaticData,
			IRandomArtifactPickupComponent>, IRandomArtifactPickupComponent {
		/// <summary>
		/// Fixed cost of 0.5 for any actor.
		/// </summary>
		public override float GetInteractionCost(int actorId) {
			return 0.5f;
		}

		/// <summary>
		/// Always lets the interactor interact and proceed; unlike the recruitment pools, ownership
		/// is not checked and ComponentType is left unset.
		/// </summary>
		public override MapEntityValidationResult CanInteract(int interactorId) {
			return new MapEntityValidationResult {Result = MapEntityValidationResult.ResultType.InteractAndProceed};
		}

		public ArtifactTier Tier => StaticData.Tier;
		public ArtifactCategory Category => StaticData.Category;

		/// <summary>
		/// Resolution is delegated to the overridable data, which receives the adventure facade.
		/// </summary>
		public ArtifactReference GetReferenceForArtifact() {
			return OverridableData.GetReferenceForArtifact(AdventureFacade);
		}

		/// <summary>
		/// Replaces the whole reference with a new one that carries only the artifact type.
		/// </summary>
		public void SetArtifact(ArtifactTypes type) {
			OverridableData.Reference = new ArtifactReference {type = type};
		}
	}


	public class
		ClientRandomArtifactPickupComponent : CommonRandomArtifactPickupComponent, IClientMapEntityComponent {
		[Inject]
		private IMenuSystemManager _menuSystemManager;

		[Inject]
		private IArtifactLookup _artifactLookup;


		/// <summary>
		/// Order: show the pickup through the shared client helper, send the interaction result for
		/// this point, then run the base interaction.
		/// </summary>
		public override void Interact(int interactorId, Vector2Int interactionPoint) {
			ClientArtifactPickupComponent.Interact(AdventureFacade, _menuSystemManager, Entity, interactorId,
				OverridableData.Reference.type);
			SendInteractionResult(interactorId, interactionPoint);
			base.Interact(interactorId, interactionPoint);
		}

		/// <summary>
		/// Uses the assigned artifact type, so SetArtifact must have run before this for the
		/// preview to be correct. Guard, scouting and interaction flags are copied straight from
		/// the payload.
		/// </summary>
		public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload) {
			ArtifactDetails details = _artifactLookup.GetDetails(OverridableData.Reference.type);
			var preVisitDetails = new ArtifactPreVisitDetails();
			preVisitDetails.NameKey = details.NameKey;
			preVisitDetails.Hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
			preVisitDetails.IsGuarded = payload.IsGuarded;
			preVisitDetails.ScoutingDetailLevel = payload.ScoutingDetailLevel;
			preVisitDetails.ScoutingProviderKey = payload.ScoutingProvider;
			preVisitDetails.Artifacts = new[] {details};
			preVisitDetails.ShowInteraction = payload.ShowInteraction;
			return preVisitDetails;
		}
	}


	public class
		AIRandomArtifactPickupComponent : CommonRandomArtifactPickupComponent, IAIMapEntityComponent {
		[Inject]
		private IAiPool _aiPool;

		[Inject]
		private AdventureDecisionInput _decisionInput;

		/// <summary>
		/// Returns no actions when the pool has no free CommanderInteractAction; otherwise it
		/// returns one action targeting this entity, with an empty result.
		/// </summary>
		public IEnumerable<IAiAction> GetInteractionActions(int interactorId) {
			ICommanderState commander = AdventureFacade.Commanders.Get(interactorId);
			CommanderInteractAction action = _aiPool.Action.Take<CommanderInteractAction>();

			if (action != null) {
				IMapEntity target = AdventureFacade.MapEntities.Get(Entity.Id);
				action.Reinitialize(commander, target, new EmptyMapEntityResult(), CommonComponentType);
				return new IAiAction[] {action};
			} else {
				return Enumerable.Empty<IAiAction>();
			}
		}
	}


	public class
		ServerRandomArtifactPickupComponent : CommonRandomArtifactPickupComponent, IServerMapEntityComponent {
		[Inject]
		private IServerCommandProcessor _commandProcessor;

		[Inject]
		private IServerAdventureFacade _facade;

		/// <summary>
		/// Uses the shared server pickup path, marked CreatedFromScratch, with the artifact type
		/// currently stored on this entity.
		/// </summary>
		public void HandleInteractResult(int interactorId, IMapEntityResult result) {
			ServerArtifactPickupComponent.ProcessInteraction(_commandProcessor, _facade, Entity, interactorId,
				OverridableData.Reference.type, ArtifactPickupComponentOverridableData.ArtifactPickupType.CreatedFromScratch,
				-1);
		}

		public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder) {
		}
	}
}
