/*
 * Holds the level-editor settings of a story actor and exposes them through a component that
 * client and server share. The actor's visibility lives in the overridable data. SetIsVisible
 * writes it and raises OnVisibleChanged with the show or hide effect. The interaction checks and
 * the name key both read it, so a hidden actor can't be interacted with and has no name. The
 * server side copies the starting visibility and the shape onto the entity's location and
 * interactable components once, in Initialize.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    /// <summary>
    /// Per-placement settings. Type decides which of Wielder, Troop or PrisonerType the editor
    /// shows, and which one GetNameKey and GetPortraitLoader read.
    /// </summary>
    [Serializable]
    public class StoryActorComponentOverridableData : IMapEntityComponentOverridableData
    {
        [LevelEditor("LevelEditor/Identifier")]
        public string Name = "Actor";
        
        [LevelEditor("LevelEditor/StoryActor/Type")]
        public StoryActorType Type;

        [LevelEditor("LevelEditor/StoryActor/Wielder")]
        [LevelEditorShowIf(nameof(Type), StoryActorType.Wielder)]
        public CommanderReference Wielder;
        
        [LevelEditor("LevelEditor/StoryActor/Troop")]
        [LevelEditorShowIf(nameof(Type), StoryActorType.Troop)]
        [TroopReference(ShowSize = false, ShowRandom = false)]
        public TroopReference Troop;
        
        [LevelEditor("LevelEditor/StoryActor/Prisoner")]
        [LevelEditorShowIf(nameof(Type), StoryActorType.Prisoner)]
        public StoryActorPrisonerType PrisonerType;
        
        [LevelEditor("LevelEditor/StoryActor/Visible")]
        public bool IsVisible;
        
        /// <summary>
        /// When this key is non-empty, GetNameKey returns it instead of the name derived from Type.
        /// </summary>
        [LevelEditor("LevelEditor/StoryActor/CustomNameKey")]
        [ProfanityFiltered]
        public string CustomNameKey = "";
        
        [LevelEditor("LevelEditor/StoryActor/Team")]
        public StartingTeamInfo Team = new StartingTeamInfo();
        
        [LevelEditor("LevelEditor/StoryActor/ArtworkDirection")]
        public ArtworkDirection ArtworkDirection;
        
        [LevelEditor("LevelEditor/ComponentShape")]
        public ComponentShape.Type Shape;
        
        /// <summary>
        /// Effect passed to OnVisibleChanged when the actor becomes visible without suppression;
        /// EffectHide below is the one passed when it becomes hidden.
        /// </summary>
        [LevelEditor("LevelEditor/StoryActor/EffectShow")]
        public AdventureSpecialEffectType EffectShow = AdventureSpecialEffectType.HeroComeEffectWatersHeroic;
        
        [LevelEditor("LevelEditor/StoryActor/EffectHide")]
        public AdventureSpecialEffectType EffectHide = AdventureSpecialEffectType.HeroGoEffectTrickery;
    }
    
    public abstract class CommonStoryActorComponent : AbstractAdventureMapEntityComponent<StoryActorComponentOverridableData, EmptyMapEntityComponentStaticData, IStoryActorComponent>,  IStoryActorComponent
    {
        [Inject]
        private IWielderLookup _wielderLookup;
        
        [Inject]
        private ITroopLookup _troopLookup;
        
        public Action<AdventureSpecialEffectType> OnVisibleChanged { get; set; }
        public string Name => OverridableData.Name;

        public StoryActorType Type => OverridableData.Type;
        public CommanderReference Wielder => OverridableData.Wielder;
        public TroopReference Troop => OverridableData.Troop;
        public StoryActorPrisonerType PrisonerType => OverridableData.PrisonerType;

        public bool GetIsVisible()
        {
            return OverridableData.IsVisible;
        }

        /// <summary>
        /// Writes the flag on every call, but raises OnVisibleChanged only when the value actually
        /// changed. Example: for a hidden actor, SetIsVisible(true, false) reports EffectShow; a
        /// second call with true reports nothing; with suppressEffect true the change is reported
        /// as None.
        /// </summary>
        public void SetIsVisible(bool isVisible, bool suppressEffect)
        {
            var isChanged = OverridableData.IsVisible != isVisible;
            OverridableData.IsVisible = isVisible;

            if (isChanged)
            {
                var effectType = suppressEffect
                    ? AdventureSpecialEffectType.None
                    : isVisible
                        ? OverridableData.EffectShow
                        : OverridableData.EffectHide;
                OnVisibleChanged?.Invoke(effectType);
            }
        }
        
        public StartingTeamType Team => OverridableData.Team.Team;
        
        public ArtworkDirection ArtworkDirection => OverridableData.ArtworkDirection;

        /// <summary>
        /// Prisoners have no portrait and get null, so callers must handle null; any Type value
        /// without a case here throws ArgumentOutOfRangeException.
        /// </summary>
        public Client.IDynamicPortraitLoader GetPortraitLoader()
        {
            return Type switch
            {
                StoryActorType.Prisoner => null,
                StoryActorType.Wielder => new Client.DynamicPortraitLoader(_wielderLookup, this.Wielder),
                StoryActorType.Troop => new Client.DynamicPortraitLoader(_troopLookup, this.Troop),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public AdventureSpecialEffectType EffectShow => OverridableData.EffectShow;
        public AdventureSpecialEffectType EffectHide => OverridableData.EffectHide;

        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            return GetValidationResult();
        }

        public override MapEntityValidationResult CanTrigger(int interactorId, float distance)
        {
            return GetValidationResult();
        }

        /// <summary>
        /// Shared by CanInteract and CanTrigger, so both ignore the interactor and the distance: a
        /// visible actor gives InteractAndProceed and a hidden one gives NothingToSee.
        /// </summary>
        private MapEntityValidationResult GetValidationResult()
        {
            MapEntityValidationResult.ResultType visible = GetIsVisible()
                ? MapEntityValidationResult.ResultType.InteractAndProceed
                : MapEntityValidationResult.ResultType.NothingToSee;

            return new MapEntityValidationResult()
            {
                Result = visible,
                ComponentType = GetType(),
                LocalizationKey = null
            };
        }

        /// <summary>
        /// Checked in this order: a hidden actor gives an empty key, then a custom key wins over
        /// the type. After that, prisoners use a fixed key, and troops and wielders take their
        /// definition's NameKey. Any other Type gives null.
        /// </summary>
        public override string GetNameKey()
        {
            if (!GetIsVisible())
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(OverridableData.CustomNameKey))
            {
                return OverridableData.CustomNameKey;
            }

            switch (OverridableData.Type)
            {
                case StoryActorType.Prisoner:
                    return "MapEntities/Pickup/CagedPrisoner";
                case StoryActorType.Troop:
                    return _troopLookup.GetDefinition(OverridableData.Troop).NameKey;
                case StoryActorType.Wielder:
                    return _wielderLookup.Get(OverridableData.Wielder).NameKey;
                default:
                    return null;
            }
        }
    }
    
    public class ClientStoryActorComponent : CommonStoryActorComponent, IClientMapEntityComponent
    {

    }

    public class ServerStoryActorComponent : CommonStoryActorComponent, IServerMapEntityComponent
    {
        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
            
        }

        /// <summary>
        /// Runs once at setup. The location status follows the stored visibility, and each optional
        /// component that is present takes the configured shape; SetIsVisible does not update these
        /// components afterwards.
        /// </summary>
        public override void Initialize()
        {

            if (Entity.TryGetComponent(out ILocationComponent locationComponent))
            {
                locationComponent.SetStatus(GetIsVisible() ? LocationComponentStatus.Visible : LocationComponentStatus.Hidden);
                locationComponent.SetShape(OverridableData.Shape);
            }

            if (Entity.TryGetComponent(out IInteractableComponent interactableComponent))
            {
                interactableComponent.SetShape(OverridableData.Shape);
            }
        }
    }
}
