/*
 * Lets a map entity be marked broken, which stops movement there and supplies the text and sound
 * keys to present. The blueprint seeds static default keys and the starting broken flag. One
 * shared component class serves as both the server and the client component. When the entity is a
 * child of another entity that also has a broken component, Initialize links the two. The child
 * then copies the parent's identifier, flag and keys at once and again on every later parent
 * change.
 */
using System;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class IsBrokenComponent : AbstractMapEntityComponentBlueprint
    {
        [SerializeField]
        private bool _startBroken;
        
        [SerializeField]
        private string _languageKey = "MapEntities/Broken";
        
        [SerializeField]
        private string _soundKey = "broken-entity";
        
        /// <summary>
        /// These defaults are used by CanInteract whenever the per-entity TextKey or SoundKey is
        /// null or empty.
        /// </summary>
        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new IsBrokenComponentStaticData()
            {
                DefaultTextKey = _languageKey,
                DefaultSoundKey = _soundKey
            };
        }

        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new IsBrokenComponentOverridableData()
            {
                IsBroken = _startBroken
            };
        }

        public override Type ServerComponentType => typeof(CommonIsBrokenComponent);
        public override Type ClientComponentType => typeof(CommonIsBrokenComponent);

        public override int Priority => -999;
    }
    
    [Serializable]
    public class IsBrokenComponentStaticData : IMapEntityComponentStaticData
    {
        public string DefaultTextKey = "MapEntities/Broken";
        public string DefaultSoundKey = "broken-entity";
    }

    [Serializable]
    public class IsBrokenComponentOverridableData : IMapEntityComponentOverridableData
    {
        /// <summary>
        /// Editable per entity in the level editor. On a child entity linked to a parent, these
        /// four fields are overwritten from the parent.
        /// </summary>
        [LevelEditor(contentProfile: ContentProfileType.StartingMap | ContentProfileType.EmbarkMap|ContentProfileType.QuestEditor)]
        public bool IsBroken;
        
        [LevelEditor("LevelEditor/Identifier", contentProfile: ContentProfileType.StartingMap | ContentProfileType.EmbarkMap|ContentProfileType.QuestEditor)]
        public string Identifier = "";

        [LevelEditor(contentProfile: ContentProfileType.StartingMap | ContentProfileType.EmbarkMap|ContentProfileType.QuestEditor)]
        public string SoundKey = ""; 

        [LevelEditor(contentProfile: ContentProfileType.StartingMap | ContentProfileType.EmbarkMap|ContentProfileType.QuestEditor)]
        [ProfanityFiltered]
        public string TextKey = "";
    }
    
    public class CommonIsBrokenComponent : AbstractAdventureMapEntityComponent<
        IsBrokenComponentOverridableData,
        IsBrokenComponentStaticData,
        IIsBrokenComponent>,
        IIsBrokenComponent,
        IServerMapEntityComponent
    {
        /// <summary>
        /// Set only when Initialize finds a parent entity with a broken component. While it stays
        /// null, HandleParentChanged returns without doing anything.
        /// </summary>
        private IIsBrokenComponent _parentIsBrokenComponent;

        /// <summary>
        /// Copies the parent's state right after subscribing, so the child starts in step with its
        /// parent rather than waiting for the parent's next change. A missing parent entity, or a
        /// parent without the component, leaves the child independent.
        /// </summary>
        public override void Initialize()
        {
            if (Entity.TryGetComponent(out IIsChildComponent child))
            {
                var parentEntity = _adventureFacade.MapEntities.Get(child.ParentEntityId);
                if (parentEntity != null && parentEntity.TryGetComponent(out IIsBrokenComponent parentIsBroken))
                {
                    _parentIsBrokenComponent = parentIsBroken;
                    _parentIsBrokenComponent.OnChanged += HandleParentChanged;
                    HandleParentChanged();
                }
            }
        }
        
        /// <summary>
        /// Overwrites all four fields from the parent, so a value set directly on the child is lost
        /// at the next parent change. Raising OnChanged afterwards lets this component's own
        /// subscribers, including its child entities, follow in turn.
        /// </summary>
        private void HandleParentChanged()
        {
            if (OverridableData == null || _parentIsBrokenComponent == null)
            {
                return;
            }
            
            OverridableData.Identifier = _parentIsBrokenComponent.Identifier;
            OverridableData.IsBroken = _parentIsBrokenComponent.IsBroken;
            OverridableData.TextKey = _parentIsBrokenComponent.TextKey;
            OverridableData.SoundKey = _parentIsBrokenComponent.SoundKey;
            
            OnChanged?.Invoke();
        }
        
        [Zenject.Inject]
        private Common.Gamestate.ICommonAdventureFacade _adventureFacade;

        /// <summary>
        /// Example: broken with an empty TextKey gives IgnoreAndStop with
        /// StaticData.DefaultTextKey. Not broken gives IgnoreAndProceed with both keys empty,
        /// whatever the data holds.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            var textKey = string.IsNullOrEmpty(TextKey) ? StaticData.DefaultTextKey : TextKey;
            var soundKey = string.IsNullOrEmpty(SoundKey) ? StaticData.DefaultSoundKey : SoundKey;

            var result = new MapEntityValidationResult
            {
                ComponentType = GetType(),
                Result = IsBroken 
                    ? MapEntityValidationResult.ResultType.IgnoreAndStop 
                    : MapEntityValidationResult.ResultType.IgnoreAndProceed,
                LocalizationKey = IsBroken ? textKey : string.Empty,
                SoundKey = IsBroken ? soundKey : string.Empty
            };

            return result;
        }

        public Action OnChanged { get; set; }

        public string Identifier => OverridableData?.Identifier;
        
        /// <summary>
        /// Reads as false and ignores writes while no overridable data exists. A real write always
        /// raises OnChanged, even if the value did not change.
        /// </summary>
        public bool IsBroken
        {
            get => OverridableData?.IsBroken ?? false;
            set
            {
                if (OverridableData == null)
                {
                    return;
                }

                OverridableData.IsBroken = value;
                OnChanged?.Invoke();
            }
        }

        public string TextKey => OverridableData?.TextKey;
        public string SoundKey => OverridableData?.SoundKey;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
        }

        public void HandleTriggerResult(int interactorId, Fennelia.Networking.IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
