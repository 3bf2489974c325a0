/*
 * Gives an artifact to the commander who visits a map entity. A blueprint, serializable
 * per-placement data and client, AI and server variants built on one common base work together
 * here. The blueprint seeds the data with a default artifact and names the three runtime types.
 * Every variant resolves the artifact through the data's GetReferenceForArtifact, which returns
 * the fixed reference for placed pickups or looks up the live artifact state for dropped ones. On
 * interaction the client shows a reward notification and reports the result; the server's handler
 * then creates or transfers the artifact and destroys the pickup entity.
 */
using System;
using Fennelia.Networking.Commands;
using SongsOfConquest;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class ArtifactPickupComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// Default data for a newly placed pickup: a CreatedFromScratch pickup whose reference is
        /// MagusBelt, which the level editor can then override per placement.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new ArtifactPickupComponentOverridableData()
            {
                Reference = new ArtifactReference
                {
                    type = ArtifactTypes.MagusBelt
                },
            };
        }

        public override Type ServerComponentType => typeof(ServerArtifactPickupComponent);
        public override Type ClientComponentType => typeof(ClientArtifactPickupComponent);
        public override Type AIComponentType => typeof(AIArtifactPickupComponent);
    }

    [Serializable]
    public class ArtifactPickupComponentOverridableData : IMapEntityComponentOverridableData
    {
        [Serializable]
        public enum ArtifactPickupType
        {
            CreatedFromScratch,
            DroppedFromCommander,
        }
        /// <summary>
        /// Chooses how the artifact is resolved: CreatedFromScratch reads Reference, while
        /// DroppedFromCommander reads DroppedArtifactStateId and, on the server, transfers that
        /// existing state instead of creating a new artifact.
        /// </summary>
        public ArtifactPickupType PickupType = ArtifactPickupType.CreatedFromScratch;

        [LevelEditor("LevelEditor/ArtifactPickupComponentOverridableData/Artifact")]
        public ArtifactReference Reference;
        /// <summary>
        /// Id of an existing artifact state, read only for DroppedFromCommander pickups; it
        /// defaults to -1, and an id with no state hits the fallback in GetReferenceForArtifact.
        /// </summary>
        public int DroppedArtifactStateId = -1;

        /// <summary>
        /// Resolves the artifact type this pickup stands for. A dropped pickup asks the facade for
        /// the stored artifact state. If the facade is null or the id has no state, it logs an
        /// error and returns GuardianEmpathy, so callers still get a value. Any pickup type without
        /// a case throws.
        /// </summary>
        public ArtifactReference GetReferenceForArtifact(ICommonAdventureFacade adventureFacade)
        {
            switch (PickupType)
            {
                case ArtifactPickupType.CreatedFromScratch:
                    return Reference;
                case ArtifactPickupType.DroppedFromCommander:
                    var type = ArtifactTypes.GuardianEmpathy;
                    // The null-conditional makes a null facade yield a null state, so it takes the
                    // same logged fallback as an unknown id.
                    IArtifactState droppedArtifactState = adventureFacade?.Artifacts.Get(DroppedArtifactStateId);
                    if (droppedArtifactState != null)
                    {
                        type = droppedArtifactState.Type;
                    }
                    else
                    {
                        Debug.LogError($"Cannot get the artifact state for state id:{DroppedArtifactStateId}. Wrong artifact will likely be awarded");
                    }
                    return new ArtifactReference {type = type};
                default:
                    throw new InvalidOperationException($"No reference can be retrieved for type:{PickupType}. Code is needed!");
            }
        }
    }

    public abstract class CommonArtifactPickupComponent : AbstractAdventureMapEntityComponent<ArtifactPickupComponentOverridableData, EmptyMapEntityComponentStaticData, IArtifactPickupComponent>, IArtifactPickupComponent
    {
        /// <summary>
        /// Flat cost of 0.5 for every interactor, whatever the pickup type.
        /// </summary>
        public override float GetInteractionCost(int interactorId) => 0.5f;

        /// <summary>
        /// No checks: every interactor gets InteractAndProceed.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId) => new MapEntityValidationResult {Result = MapEntityValidationResult.ResultType.InteractAndProceed};

        public ArtifactReference GetReferenceForArtifact()
        {
            return OverridableData.GetReferenceForArtifact(AdventureFacade);
        }
    }

    public class ClientArtifactPickupComponent : CommonArtifactPickupComponent, IClientMapEntityComponent
    {
        [Inject] private Client.Menu.IMenuSystemManager _menuSystemManager = default;
        [Inject] private Artifacts.IArtifactLookup _artifactLookup = default;
        [Inject] private ICommonAdventureFacade _adventureFacade = default;
        /// <summary>
        /// Shows the reward popup first, then reports the interaction result, then runs the base
        /// handling. The artifact type comes from the injected facade, while the commander lookup
        /// uses the base AdventureFacade.
        /// </summary>
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            Interact(AdventureFacade, _menuSystemManager, Entity, interactorId, OverridableData.GetReferenceForArtifact(_adventureFacade).type);
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }

        /// <summary>
        /// Static, so a reward popup can be shown from the commander id and artifact type alone;
        /// the notification lists exactly this one artifact.
        /// </summary>
        public static void Interact(ICommonAdventureFacade facade, Client.Menu.IMenuSystemManager menuSystemManager, IMapEntity entity, int commanderId, ArtifactTypes artifact)
        {
            ICommanderState commanderState = facade.Commanders.Get(commanderId);
            menuSystemManager.AdventureMenusystem.ShowRewardWorldNotification(commanderState.Id, new[]{artifact});
        }

        /// <summary>
        /// Builds the details shown before a visit. The name and artifact details come from the
        /// lookup for the resolved type; the guard, scouting and interaction flags are copied
        /// unchanged from the payload.
        /// </summary>
        public override Details.IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
        {
            var artifactDetail = _artifactLookup.GetDetails(OverridableData.GetReferenceForArtifact(_adventureFacade).type);
            var preVisitDetails = new ArtifactPreVisitDetails();
            preVisitDetails.NameKey = artifactDetail.NameKey;
            preVisitDetails.Hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower;
            preVisitDetails.IsGuarded = payload.IsGuarded;
            preVisitDetails.ScoutingDetailLevel = payload.ScoutingDetailLevel;
            preVisitDetails.ScoutingProviderKey = payload.ScoutingProvider;
            preVisitDetails.Artifacts = new Details.ArtifactDetails[]{artifactDetail};
            preVisitDetails.ShowInteraction = payload.ShowInteraction;
            return preVisitDetails;
        }
    }

    public class AIArtifactPickupComponent : CommonArtifactPickupComponent, IAIMapEntityComponent
    {
        [Inject] private Common.Ai.IAiPool _aiPool = default;

        /// <summary>
        /// Offers the AI exactly one action: a pooled CommanderInteractAction reinitialized for
        /// this commander and entity with an empty result. Unlike the attackable component, it does
        /// not check the pool result for null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Fennelia.UtilityAI.IAiAction> GetInteractionActions(int interactorId)
        {
            var commanderState = AdventureFacade.Commanders.Get(interactorId);
            var mapEntity = AdventureFacade.MapEntities.Get(Entity.Id);
            var action = _aiPool.Action.Take<Common.Ai.Adventure.Action.CommanderInteractAction>();
            action.Reinitialize(commanderState, mapEntity, new EmptyMapEntityResult(), CommonComponentType );
            return new[]{action};
        }
    }

    public class ServerArtifactPickupComponent : CommonArtifactPickupComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor = default;
        [Inject] private IServerAdventureFacade _facade = default;

        /// <summary>
        /// Awards the artifact using this pickup's data. The result argument is not read.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            ProcessInteraction(_commandProcessor, _facade, Entity, interactorId, OverridableData.GetReferenceForArtifact(_facade).type, OverridableData.PickupType, OverridableData.DroppedArtifactStateId);
        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        /// <summary>
        /// A placed pickup issues a command to create a new artifact for the commander. A dropped
        /// pickup issues a command that hands the existing state over by id. The artifact argument
        /// is used only in the create branch, and droppedArtifactId only in the pickup branch.
        /// </summary>
        public static void ProcessInteraction(IServerCommandProcessor commandProcessor, IServerAdventureFacade facade, IMapEntity entity, int commanderId, ArtifactTypes artifact, ArtifactPickupComponentOverridableData.ArtifactPickupType pickupType, int droppedArtifactId)
        {
            switch (pickupType)
            {
                case ArtifactPickupComponentOverridableData.ArtifactPickupType.CreatedFromScratch:
                    commandProcessor.ProcessServerRequest(new CreateArtifactCommand.Request(artifact, commanderId));
                    break;
                case ArtifactPickupComponentOverridableData.ArtifactPickupType.DroppedFromCommander:
                    commandProcessor.ProcessServerRequest(new PickupArtifactCommand.Request(droppedArtifactId, commanderId));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pickupType), pickupType, null);
            }
            // Runs after either award command, so the pickup leaves the map once collected; an
            // unmatched pickup type throws before this point and the entity stays.
            commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(entity.Id, DestroyReason.None));
        }
    }
}
