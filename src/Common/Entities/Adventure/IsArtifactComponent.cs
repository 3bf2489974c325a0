/*
 * Defines a map pickup that grants one artifact. The blueprint turns its editor settings into
 * overridable data for each entity. That data holds either a fixed artifact or one drawn at random
 * from the manifest within a power range. The shared component answers interaction checks through
 * the data's interaction restriction. On interaction, the client shows the reward and sends the
 * interaction result. The server's result handler grants the artifact and removes the entity, and
 * the AI component offers at most one pooled interact action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IsArtifactComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField] 
        private InteractionRestriction _interactionRestriction = new InteractionRestriction();
        
        [SerializeField]
        private bool _randomizeArtifact;

        /// <summary>
        /// Used only when _randomizeArtifact is false; when it is true, CreateOverridableData
        /// replaces it with a random pick.
        /// </summary>
        [SerializeField]
        [LevelEditorHideIf(nameof(_randomizeArtifact))]
        private ArtifactTypes _artifact = ArtifactTypes.AmuletOfMagicShield;

        /// <summary>
        /// Inclusive bounds for the random pick: an artifact with Power 15 still qualifies under
        /// the default 0 to 15 range.
        /// </summary>
        [SerializeField]
        [LevelEditorShowIf(nameof(_randomizeArtifact))]
        private MinMax _powerLevel = new MinMax(0, 15);

        /// <summary>
        /// Read only when randomizing, and must then be assigned, because GetAll is called on it.
        /// </summary>
        [SerializeField]
        private Common.Artifacts.ArtifactManifest _artifactManifest;
        
        /// <summary>
        /// Runs once per entity, so with randomizing on, two entities from the same blueprint can
        /// receive different artifacts.
        /// </summary>
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            var overridableData = new IsArtifactComponentOverridableData();

            var artifact = _artifact;
            if (_randomizeArtifact)
            {
                var artifactPool = _artifactManifest.GetAll()
                    .Where((x) => x.Power >= _powerLevel.min && x.Power <= _powerLevel.max).ToList();

                // An empty pool means no manifest entry falls inside the power range, so creation
                // throws instead of placing an artifact outside it.
                if (artifactPool.Count == 0)
                {
                    throw new InvalidOperationException(
                        $"Cannot choose a random artifact with given power levels. Object:{this.name}"
                    );
                }
                
                // Integer Random.Range excludes its upper bound, so with three candidates the
                // index is 0, 1 or 2, each equally likely. The entry's Id is cast directly to
                // ArtifactTypes.
                artifact = (ArtifactTypes)artifactPool[Random.Range(0, artifactPool.Count)].Id;
            }
            
            overridableData.Artifact = artifact;
            // The restriction is copied, so each overridable data made by this blueprint has its
            // own InteractionRestriction object.
            overridableData.InteractionRestriction = JsonUtility.FromJson<InteractionRestriction>(JsonUtility.ToJson(_interactionRestriction));
            return overridableData;
        }

        public override Type ServerComponentType => typeof(ServerIsArtifactComponent);
        public override Type ClientComponentType => typeof(ClientIsArtifactComponent);
        public override Type AIComponentType => typeof(AIIsArtifactComponent);
    }

    [Serializable]
    public class IsArtifactComponentOverridableData : IMapEntityComponentOverridableData
    {
        public InteractionRestriction InteractionRestriction = new InteractionRestriction();

        [LevelEditor(contentProfile: ContentProfileType.StartingMap | ContentProfileType.EmbarkMap| ContentProfileType.QuestEditor)]
        public ArtifactTypes Artifact = ArtifactTypes.AmuletOfMagicShield;
    }

    public abstract class CommonIsArtifactComponent : AbstractAdventureMapEntityComponent<
        IsArtifactComponentOverridableData, 
        EmptyMapEntityComponentStaticData, 
        IIsArtifactComponent>, IIsArtifactComponent
    {
        public ArtifactTypes Artifact => OverridableData.Artifact;

        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            return OverridableData.InteractionRestriction.CanInteract(
                interactorId,
                AdventureFacade,
                Entity.InteractionStats,
                GetType(),
                FactionLookup
            );
        }

        /// <summary>
        /// Counts as visited only when the restriction's result is IgnoreAndProceed or
        /// IgnoreAndStop; every other result type counts as not visited.
        /// </summary>
        public override bool DidVisit(int interactorId)
        {
            var result = OverridableData.InteractionRestriction.CanInteract(
                interactorId,
                AdventureFacade,
                Entity.InteractionStats,
                GetType(),
                FactionLookup
            ).Result;

            return result == MapEntityValidationResult.ResultType.IgnoreAndProceed ||
                   result == MapEntityValidationResult.ResultType.IgnoreAndStop;
        }

        /// <summary>
        /// Flat cost that is the same for every interactor.
        /// </summary>
        public override float GetInteractionCost(int interactorId)
        {
            return 0.5f;
        }
    }

    public class ClientIsArtifactComponent : CommonIsArtifactComponent, IClientMapEntityComponent
    {
        [Inject]
        private IMenuSystemManager _menuSystemManager;
        
        /// <summary>
        /// Shows the reward notification to the interacting commander first, then sends the
        /// interaction result, and only then runs the base Interact.
        /// </summary>
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            
            _menuSystemManager.AdventureMenusystem.ShowRewardWorldNotification(commander.Id, new []{OverridableData.Artifact});
            SendInteractionResult(interactorId, interactionPoint);
            base.Interact(interactorId, interactionPoint);
        }
    }

    public class AIIsArtifactComponent : CommonIsArtifactComponent, IAIMapEntityComponent
    {
        [Inject] 
        private IAiPool _aiPool;
        
        /// <summary>
        /// Yields at most one action: a CommanderInteractAction taken from the shared pool and
        /// re-pointed at this commander and entity. If the pool returns null, the AI gets no action
        /// for this entity.
        /// </summary>
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            var entity = AdventureFacade.MapEntities.Get(Entity.Id);
            var action = _aiPool.Action.Take<CommanderInteractAction>();
            
            if (action != null)
            {
                action.Reinitialize(commander, entity, new EmptyMapEntityResult(), CommonComponentType);
                return new IAiAction[] { action };
            }
            
            return Enumerable.Empty<IAiAction>();
        }
    }

    public class ServerIsArtifactComponent : CommonIsArtifactComponent, IServerMapEntityComponent
    {
        [Inject] 
        private IServerCommandProcessor _commandProcessor;
        
        /// <summary>
        /// Grants the artifact to the interactor and then destroys the map entity, so the pickup
        /// disappears once collected. The result argument is not read.
        /// </summary>
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            _commandProcessor.ProcessServerRequest(new Common.Adventure.CreateArtifactCommand.Request(OverridableData.Artifact, interactorId));
            _commandProcessor.ProcessServerRequest(new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None));
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
